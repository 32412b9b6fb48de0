/*
 * Filters a list of modules by a search text and gathers the words such a search can match. The
 * caller sets searchModels, either through the constructor or the two-argument DoModelSearch, and
 * picks searchMode and searchHaystack as int values of the enums. Both default to 0, which means
 * CONTAINS and KEYWORDSTITLE. DoModelSearch compares the text, ignoring case, against a module's
 * keywords, its title or both. getKeywords lists the distinct words of the same haystack.
 */
using System;
using System.Collections.Generic;
namespace MasterApp
{
    public class SearchHelper
    {
        public SearchHelper()
        {
        }

        public enum SearchMode
        {
            CONTAINS,
            STARTSWITH
        }

        public enum SearchHaystack
        {
            KEYWORDSTITLE,
            KEYWORDS,
            TITLE
        }

        /// <summary>
        /// Filled anew by each getKeywords call and stays null until the first call.
        /// </summary>
        public List<string> keywords;
        /// <summary>
        /// Holds an int value of SearchMode; any other value makes DoModelSearch return no matches.
        /// </summary>
        public int searchMode;
        /// <summary>
        /// Holds an int value of SearchHaystack. A value outside the enum leaves the keywords in
        /// the key list, but neither check runs, so nothing matches.
        /// </summary>
        public int searchHaystack;
        public List<ModuleModel> searchModels { get; set; }

        public SearchHelper(List<ModuleModel> m)
        {
            this.searchModels = m; // list of modules
        }

        /// <summary>
        /// Replaces the stored module list before searching, so later calls without a list search
        /// this same one.
        /// </summary>
        public List<ModuleModel> DoModelSearch(List<ModuleModel> m, string text)
        {
            this.searchModels = m;

            return DoModelSearch(text);
        }

        public List<ModuleModel> DoModelSearch(String text)
        {
            // When no list has been set, the result is an empty list rather than null.
            if (searchModels == null)
            {
                return new List<ModuleModel>();
            }

            List<ModuleModel> matches = new List<ModuleModel>();

            foreach (ModuleModel m in searchModels)
            {
                // Builds the words to test for this module: its keywords, plus the title for
                // KEYWORDSTITLE, or only the title for TITLE. With KEYWORDS and a module that has
                // no keywords, the list is empty and the module is never tested.
                List<string> keys = new List<string>();

                foreach (string key in m.extra.getKeyWordsArray())
                {
                    keys.Add(key); // keywords
                }

                switch (searchHaystack)
                {
                    case (int)SearchHaystack.KEYWORDSTITLE:
                        keys.Add(m.title);
                        break;
                    case (int)SearchHaystack.KEYWORDS:
                        break;
                    case (int)SearchHaystack.TITLE:
                        keys.Clear();
                        keys.Add(m.title);
                        break;

                }

                foreach (string s in keys.ToArray())
                {
                    // Once a module has matched, its remaining keys are skipped, so each module
                    // appears at most once and in input order.
                    if (!matches.Contains(m))
                    {
                        switch (searchMode)
                        {
                            case (int)SearchMode.CONTAINS:

                                // keywords
                                if (searchHaystack == (int)SearchHaystack.KEYWORDS || searchHaystack == (int)SearchHaystack.KEYWORDSTITLE)
                                {
                                    // Lowercasing both sides makes the test case-insensitive; for
                                    // example, key "Garden" and text "DEN" become "garden" and
                                    // "den" and match.
                                    if (s.ToLower().Contains(text.ToLower()))
                                    {
                                        matches.Add(m);
                                        // This break leaves the switch, not the foreach; the
                                        // Contains check above then skips the module's other keys.
                                        break;
                                    }
                                }

                                // title
                                if (!matches.Contains(m) && (searchHaystack == (int)SearchHaystack.KEYWORDSTITLE || searchHaystack == (int)SearchHaystack.TITLE))
                                    if (m.title.ToLower().Contains(text.ToLower()))
                                        matches.Add(m);

                                break;

                            // Same flow as CONTAINS, but the word must begin with the text: key
                            // "Abc" matches "ab" but not "bc".
                            case (int)SearchMode.STARTSWITH:

                                // keywords
                                if (searchHaystack == (int)SearchHaystack.KEYWORDS || searchHaystack == (int)SearchHaystack.KEYWORDSTITLE)
                                {
                                    if (s.ToLower().StartsWith(text.ToLower()))
                                    {
                                        matches.Add(m);
                                        break;
                                    }
                                }

                                // title
                                if (!matches.Contains(m))
                                {
                                    if (searchHaystack == (int)SearchHaystack.KEYWORDSTITLE || searchHaystack == (int)SearchHaystack.TITLE)
                                    {
                                        if (m.title.ToLower().StartsWith(text.ToLower()))
                                            matches.Add(m);
                                    }
                                }

                                break;
                           
                        }
                    }

                }
            }

            return matches;
        }

        public List<String> getKeywords()
        {
            keywords = new List<string>();

            // Collects distinct words across all modules using the same haystack rules as
            // DoModelSearch, keeping first-seen order. Duplicates are compared case-sensitively,
            // so "Tree" and "tree" both appear.
            foreach (ModuleModel m in searchModels)
            {

                if (searchHaystack == (int)SearchHaystack.KEYWORDS || searchHaystack == (int)SearchHaystack.KEYWORDSTITLE)
                {
                    foreach (string s in m.extra.getKeyWordsArray()) // keywords
                    {
                        if (!keywords.Contains(s))
                            keywords.Add(s);
                    }
                }

                if (searchHaystack == (int)SearchHaystack.KEYWORDSTITLE || searchHaystack == (int)SearchHaystack.TITLE)
                {
                    if (!keywords.Contains(m.title)) // title
                        keywords.Add(m.title);
                }

            }

            return keywords;
        }
    }
}
