/*
 * Holds extra data for a module, including a comma-separated keyword string that getKeyWordsArray
 * splits into trimmed entries and caches on first use.
 */
using System;

namespace MasterApp.@static.Models
{
    public class ModuleExtra
    {
        public string html_url { get; set; }

        public string url { get; set; }

        public string openextern { get; set; }

        public string preview_image { get; set; }

        public string media_meta { get; set; }

        public int update_kind { get; set; }

        public int transfer_kind { get; set; }

        public string keywords { get; set; }

        string[] keywordsArray { get; set; }

        public ModuleExtra()
        {
        }

        /// <summary>
        /// A null or empty keywords gives a fresh empty array that is not cached. Otherwise the
        /// first call stores the split result, e.g. "a, b" becomes ["a","b"], and later calls
        /// return that same array even if keywords has since changed.
        /// </summary>
        public string[] getKeyWordsArray()
        {
            if (keywords == null || keywords == "")
            {
                return new string[0];
            }
            if (this.keywordsArray != null)
            {
                return this.keywordsArray;
            }
            this.keywordsArray = keywords.Split(',');
            for (int i = 0; i < this.keywordsArray.Length; i++)
            {
                this.keywordsArray[i] = this.keywordsArray[i].Trim();
            }
            return this.keywordsArray;
        }
    }
}
