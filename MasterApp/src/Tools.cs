using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// Category filters of the survey list. A category row holds its names in LanguageType order
    /// (de, en, es); surveys and the filter lists carry the German name (column 0), the pickers
    /// show the name of ConstantsCommon.actualLanguage. The heading "Titel" is always kept.
    /// </summary>
    public static class Tools
    {
        const string heading = "Titel";

        public static void copyListToList<T>(List<T> from, List<T> to)
        {
            to.Clear();
            to.AddRange(from);
        }

        public static string[][] convert2DStringListToArray(List<List<string>> list)
        {
            return list == null ? new string[0][] : list.Select(row => row.ToArray()).ToArray();
        }

        /// <summary>
        /// type is the CategoryType level: 1 main, 2 sub, 3 sub_1, 4 sub_2.
        /// </summary>
        static bool hasCategory(SurveyModel survey, string category, int type)
        {
            return survey != null && survey.categories[type - 1].Contains(category);
        }

        /// <summary>
        /// The categories of one level (index 0..3 of allCategoryLanguages) that a survey uses, in
        /// the order of the category list.
        /// </summary>
        public static List<string> filterCategories(List<SurveyModel> surveys, string[][] categories, int level)
        {
            return categories.Select(row => row[0])
                .Where(cat => cat == heading || surveys.Any(s => hasCategory(s, cat, level + 1)))
                .ToList();
        }

        /// <summary>
        /// Keeps the categories of level type that a survey of category parent (at level
        /// parentType) uses; both levels count 1 main .. 4 sub_2.
        /// </summary>
        public static List<string> filterSubCategoriesByMainCategory(List<string> categories, List<SurveyModel> surveys, string parent, int type, int parentType)
        {
            List<SurveyModel> parents = filterSurveysByCategory(surveys, parent, parentType);
            return categories.Where(cat => cat == heading || parents.Any(s => hasCategory(s, cat, type))).ToList();
        }

        /// <summary>
        /// "All" and the heading narrow nothing.
        /// </summary>
        public static List<SurveyModel> filterSurveysByCategory(List<SurveyModel> surveys, string category, int type)
        {
            return surveys.Where(s => category == Resources.AppResource.All || category == heading || hasCategory(s, category, type)).ToList();
        }

        /// <summary>
        /// The name of a category of level (0..3) in the app's language; names not in the level's
        /// list (such as "All") come back unchanged.
        /// </summary>
        public static string getTranslatedCatItem(string item, int level)
        {
            string[] row = ConstantsCommon.allCategoryLanguages?[level].FirstOrDefault(r => r[0] == item);
            if (row == null || row.Length <= ConstantsCommon.actualLanguage || string.IsNullOrEmpty(row[ConstantsCommon.actualLanguage]))
            {
                return item;
            }
            return row[ConstantsCommon.actualLanguage];
        }

        /// <summary>
        /// Refills a picker's items with the list translated, index for index.
        /// </summary>
        public static void updatePickerCollectionItemsWithStringList(ObservableCollection<string> items, List<string> list, int level)
        {
            items.Clear();
            foreach (string item in list)
            {
                items.Add(getTranslatedCatItem(item, level));
            }
        }

        public static string getAppVersion()
        {
            ISpecific specific = DependencyService.Get<ISpecific>();
            return specific != null ? specific.GetAppVersion() : typeof(Tools).Assembly.GetName().Version.ToString();
        }
    }
}
