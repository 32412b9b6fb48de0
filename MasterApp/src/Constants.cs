using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The app's settings: ConstantsCommon and what this app adds to it.
    /// </summary>
    public class Constants : ConstantsCommon
    {
        // Learning portal and video portal; the host fills them in from its server setting.
        public static string URL_LMS = "";
        public static string URL_VIDEOPORTAL = "";

        // Background behind the selected section or page icon.
        public static Color colorOBMETRASelected = Color.FromRgb(5, 102, 165); // #0566a5

        // The course list shows its category filter.
        public static new bool showCategories = true;

        // Navigations counted before the offline hint or the slow-network sheet is shown again.
        public static int networkHintGap = 5;
        public static int slowCountGap = 5;
    }
}
