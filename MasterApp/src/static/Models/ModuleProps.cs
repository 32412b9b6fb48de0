/*
 * Keeps a module's last update timestamp and viewed flag; Output frames both in a multi-line block
 * between asterisk lines.
 */
namespace MasterApp.@static.Models
{
    public class ModuleProps
    {
        public long updatedTimestamp { get; set; }

        public bool viewed { get; set; }

        public string Output()
        {
            return "*** ModuleProps ***\nupdatedTimestamp: " + updatedTimestamp + "\nviewed: " + viewed + "\n***************";
        }
    }
}
