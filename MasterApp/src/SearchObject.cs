/*
 * Wraps one settable name string, supplied when the object is constructed.
 */
namespace MasterApp
{
    public class SearchObject
    {
        public string Name { get; set; }

        public SearchObject(string name)
        {
            Name = name;
        }
    }
}
