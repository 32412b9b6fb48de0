// Stands in for the Microsoft.AppCenter packages (AppCenter, Analytics, Crashes): the usage and
// crash reporting service. It prints which services it is asked to start.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine("[appcenter] start " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    // The usage service; the app only names it to AppCenter.Start.
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    // The crash service; the app only names it to AppCenter.Start.
    public static class Crashes
    {
    }
}
