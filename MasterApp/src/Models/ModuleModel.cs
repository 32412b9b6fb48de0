using System.Collections.Generic;
using MasterApp.@static.Models;

namespace MasterApp
{
    /// <summary>
    /// One module of a survey page; slug names its kind (text_short, single_choice, send_pdf, upload_image, ...).
    /// </summary>
    public class ModuleModel
    {
        public int id { get; set; }
        public int sid { get; set; }
        // 1-based position of the page in the survey's page_names.
        public int page { get; set; }
        public string slug { get; set; }
        public string title { get; set; } = "";
        public string text { get; set; } = "";
        public int showTitle { get; set; } = 1;
        public int hidden { get; set; }
        // Choice bounds; -1 turns a bound off.
        public int selectMin { get; set; } = -1;
        public int selectMax { get; set; } = -1;
        public int selectAtLeastMinimum { get; set; }
        public List<ElementsModel> elements { get; set; } = new List<ElementsModel>();
        public ModuleExtra extra { get; set; } = new ModuleExtra();
        public bool isDemoModel { get; set; }
    }

    /// <summary>
    /// An answer option (choice modules) or the file of a file module; updated is a Unix timestamp.
    /// </summary>
    public class ElementsModel
    {
        public int id { get; set; }
        public string text { get; set; }
        public string url { get; set; }
        public long filesize { get; set; }
        public long updated { get; set; }
        public string localUrl { get; set; }
        public string filename { get; set; }
        public bool loaded { get; set; }
    }
}
