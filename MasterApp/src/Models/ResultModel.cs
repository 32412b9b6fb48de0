using System.Collections.Generic;

namespace MasterApp
{
    /// <summary>
    /// The user's answers to one survey: one ResultElementModel per module (mid).
    /// </summary>
    public class ResultModel
    {
        public int id { get; set; }
        public int sid { get; set; }
        public string user { get; set; }
        public List<ResultElementModel> result { get; set; } = new List<ResultElementModel>();
    }

    /// <summary>
    /// The answer to one module: value (ids, or the text), value_text (option texts), valuesMC
    /// ([element id, selected] pairs) and the captured files in l_urls.
    /// </summary>
    public class ResultElementModel
    {
        public int mid { get; set; }
        public string value { get; set; }
        public string value_text { get; set; }
        public int[][] valuesMC { get; set; }
        public List<URLModel> l_urls { get; set; } = new List<URLModel>();
    }

    /// <summary>
    /// A captured file: its local name, where and when it was taken, and its address once uploaded.
    /// </summary>
    public class URLModel
    {
        public string url { get; set; }
        public string web_url { get; set; }
        public bool uploaded { get; set; }
        public PositionModel location { get; set; } = new PositionModel();
    }

    public class PositionModel
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// Where an upload goes: path on the FTP server and the web url it is then reached at.
    /// </summary>
    public class FileModel
    {
        public string path { get; set; }
        public string url { get; set; }
    }
}
