using System.Collections.Generic;

namespace MasterApp
{
    /// <summary>
    /// A page icon: page is the index in the survey's page_names_array, section the section index.
    /// </summary>
    public class PageModel
    {
        public int page { get; set; }
        public int section { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
    }

    public class SimpleTableModel
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public int SectionID { get; set; }

        public SimpleTableModel(string title, string text, int id)
        {
            Title = title;
            Text = text;
            SectionID = id;
        }
    }

    /// <summary>
    /// A row of the page list: the page's name and whether all its questions are answered.
    /// </summary>
    public class SurveyPageModel
    {
        public string Name { get; set; }
        public bool Completed { get; set; }

        public SurveyPageModel(string name, bool completed)
        {
            Name = name;
            Completed = completed;
        }
    }

    /// <summary>
    /// A menu entry of the main menu; menu_item_parent is the ID of its parent, 0 at the top.
    /// </summary>
    public class NavItemModel
    {
        public int ID { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public string icon { get; set; }
        public int menu_item_parent { get; set; }
        public bool hasChildren { get; set; }
        public string meta_name { get; set; }
        public int show_header_footer { get; set; }
        public int open_new_window { get; set; }
    }

    /// <summary>
    /// The category tree levels; each category is its name per language (de, en, es).
    /// </summary>
    public class CategoryModel
    {
        public List<List<string>> main { get; set; } = new List<List<string>>();
        public List<List<string>> sub { get; set; } = new List<List<string>>();
        public List<List<string>> sub_1 { get; set; } = new List<List<string>>();
        public List<List<string>> sub_2 { get; set; } = new List<List<string>>();
    }

    /// <summary>
    /// What an app link (URL scheme or QR code) asks to open: survey sid, module mid.
    /// </summary>
    public class AppURLModel
    {
        public int sid { get; set; }
        public int mid { get; set; }
        public int install { get; set; }
        public int check_access { get; set; }
    }

    public class Token
    {
    }

    /// <summary>
    /// The payload of the app's MessagingCenter messages.
    /// </summary>
    public class MessagingModel
    {
        public bool[] bools { get; set; }
        public string[] text { get; set; }
        public long[] longs { get; set; }
        public double[] doubles { get; set; }
        public object[] extraObjects { get; set; }

        public MessagingModel()
        {
        }

        public MessagingModel(bool[] bools, string[] text = null, long[] longs = null, double[] doubles = null)
        {
            this.bools = bools;
            this.text = text;
            this.longs = longs;
            this.doubles = doubles;
        }
    }
}
