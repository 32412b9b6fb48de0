using System;
using System.Collections.Generic;
using System.Linq;
using MasterApp.@static.Models;
using Newtonsoft.Json;

namespace MasterApp
{
    /// <summary>
    /// A survey or course as the backend sends it: sections, pages (each in a section, possibly
    /// hidden) and modules (each on a 1-based page). The *_array members and the arrays built by
    /// the methods are what the views index; hidden pages are left out of them.
    /// </summary>
    public class SurveyModel
    {
        public class SurveyExtra
        {
            public string survey_image_path { get; set; }
        }

        public int id { get; set; }
        public string title { get; set; }
        public string text { get; set; }
        public SurveyExtra extra { get; set; } = new SurveyExtra();

        // Per level (0 main, 1 sub, 2 sub_1, 3 sub_2) the base names (first column of CategoryModel) of the survey's categories.
        public string[][] categories { get; set; } = { new string[0], new string[0], new string[0], new string[0] };

        public string[] section_names { get; set; } = new string[0];
        public string[] section_textes { get; set; } = new string[0];
        public List<SurveySectionExtra> section_extra { get; set; } = new List<SurveySectionExtra>();

        // One entry per page, hidden ones included: name, hidden flag (1 = hidden), section index, icon URL.
        public string[] page_names { get; set; } = new string[0];
        public int[] pages_hidden { get; set; } = new int[0];
        public int[] page_sections { get; set; } = new int[0];
        public string[] page_icons { get; set; } = new string[0];

        public List<ModuleModel> modules { get; set; } = new List<ModuleModel>();

        public bool isDemoModel { get; set; }
        public DateTime timing_start_date { get; set; }
        // DateTime.MinValue while the survey is still in the server's list.
        public DateTime deletedLocally { get; set; }

        // Positions (in page_names) of the pages that are not hidden.
        int[] visiblePages => Enumerable.Range(0, page_names.Length).Where(i => !(pages_hidden.Length > i && pages_hidden[i] != 0)).ToArray();

        [JsonIgnore] public string[] page_names_array => visiblePages.Select(i => page_names[i]).ToArray();
        // Hidden flags of the pages in page_names_array, which holds visible pages only.
        [JsonIgnore] public int[] pages_hidden_array => new int[visiblePages.Length];
        [JsonIgnore] public string[] section_names_array => section_names;
        [JsonIgnore] public string[] section_textes_array => section_textes;
        [JsonIgnore] public int num_sections => section_names.Length;
        [JsonIgnore] public int num_pages => visiblePages.Length;
        [JsonIgnore] public int num_modules => modules.Count;

        ModuleModel[] modulesOnPage(int position) => modules.Where(m => m.page == position + 1).ToArray();

        /// <summary>
        /// The modules of each visible page, indexed like page_names_array.
        /// </summary>
        public ModuleModel[][] getModulesArray() => visiblePages.Select(modulesOnPage).ToArray();

        /// <summary>
        /// The modules of every page, hidden pages included, so a module can be opened directly.
        /// </summary>
        public ModuleModel[][] getPageModulesArray() => Enumerable.Range(0, page_names.Length).Select(modulesOnPage).ToArray();

        /// <summary>
        /// Per section, its visible pages; PageModel.page is the page's index in page_names_array.
        /// </summary>
        public PageModel[][] createSectionPageArray()
        {
            int[] visible = visiblePages;
            return Enumerable.Range(0, num_sections).Select(s => Enumerable.Range(0, visible.Length)
                .Where(p => (page_sections.Length > visible[p] ? page_sections[visible[p]] : 0) == s)
                .Select(p => new PageModel { page = p, section = s, title = page_names[visible[p]], icon = page_icons.Length > visible[p] ? page_icons[visible[p]] : null })
                .ToArray()).ToArray();
        }

        /// <summary>
        /// Per section and visible page, the page's modules that are not hidden (what the search sees).
        /// </summary>
        public ModuleModel[][][] createSectionPageModelArray()
        {
            ModuleModel[][] pageModules = getModulesArray();
            return createSectionPageArray().Select(pages => pages.Select(pm => pageModules[pm.page].Where(m => m.hidden != 1).ToArray()).ToArray()).ToArray();
        }

        public SurveySectionExtra getSurveySectionExtraWithID(int id) => section_extra.FirstOrDefault(e => e.index == id);
    }
}
