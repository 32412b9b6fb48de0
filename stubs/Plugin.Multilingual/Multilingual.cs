// Stands in for the Plugin.Multilingual package: the device's language and the culture the app
// chose. The host may set either.
using System.Globalization;

namespace Plugin.Multilingual
{
    public static class CrossMultilingual
    {
        public static MultilingualImplementation Current { get; } = new MultilingualImplementation();
    }

    public class MultilingualImplementation
    {
        CultureInfo currentCultureInfo;

        public CultureInfo DeviceCultureInfo { get; set; } = CultureInfo.CurrentUICulture;

        // The chosen culture, else the device's; choosing one also makes it the thread's culture.
        public CultureInfo CurrentCultureInfo
        {
            get => currentCultureInfo ?? DeviceCultureInfo;
            set
            {
                currentCultureInfo = value;
                CultureInfo.CurrentCulture = value;
                CultureInfo.CurrentUICulture = value;
            }
        }
    }
}
