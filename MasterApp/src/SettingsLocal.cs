/*
 * Holds mutable app-wide state in one object reached through the static Default instance. It
 * covers navigation objects, network alert counters and switches, the selected categories and
 * startup flags.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp
{
    public class SettingsLocal
    {
        /// <summary>
        /// Created once when the type is first used; constructing another SettingsLocal gives a
        /// separate object whose state is not shared.
        /// </summary>
        public static readonly SettingsLocal Default = new SettingsLocal();

        /// <summary>
        /// Only these three values are set explicitly. Lists and objects such as PageStack stay
        /// null, and counters such as networkHintCount stay 0 until assigned.
        /// </summary>
        public SettingsLocal()
        {
            hideNetworkSlowAlert = false;
            hideNetworkHintAlert = false;
            loadSurveyError = 0;
        }

		public string SomeSetting { get; set; }
        public List<string> PageStack { get; set; }
        public BasePageModel NavigationPage { get; set; }
        public NavigationControl NavigationControl { get; set; }
        public Network Network { get; set; }
        public bool reloadMenu { get; set; }
        public bool forceReg { get; set; }

        public int networkHintCount { get; set; }
        public int networkSlowCount { get; set; }
        public bool hideNetworkSlowAlert { get; set; }
        public bool hideNetworkHintAlert { get; set; }
        public bool globalOfflineMode { get; set; }
        public bool adminMode { get; set; }

        public List<string> pageIconsDownloaded { get; set; }
        public int startUpInfoShown { get; set; }

        public AppURLModel appURLModel { get; set; }
        public CategoryModel categories { get; set; }
        public string actualMainCategory { get; set; }
        public string actualSubCategory { get; set; }
        public string actualSubCategory1 { get; set; }
        public string actualSubCategory2 { get; set; }

        /// <summary>
        /// A plain field rather than a property, starting as false.
        /// </summary>
        public bool startedFromURL = false;
        public int loadSurveyError { get; set; }
    }
}
