using System;
using System.Collections.Generic;

namespace MasterApp
{
    /// <summary>
    /// The app's parameters on the web site's addresses.
    /// </summary>
    public static class WebService
    {
        /// <summary>
        /// Appends hide_header_footer=1 (when asked), the user (user_enc, encoded, with
        /// encryptUsername) and the device ID (both left out for a simple request, e.g. the
        /// forgotten-password page), and source=app, or source=browser for the external browser.
        /// </summary>
        public static string addURLParameters(string url, bool simple, bool removeHeaderFooter, bool externalBrowser = false)
        {
            var parameters = new List<string>();
            if (removeHeaderFooter)
            {
                parameters.Add("hide_header_footer=1");
            }
            if (!simple)
            {
                if (AppProperties.UserName != "")
                {
                    parameters.Add(Constants.encryptUsername
                        ? "user_enc=" + Uri.EscapeDataString(RestService.encode(AppProperties.UserName))
                        : "user=" + Uri.EscapeDataString(AppProperties.UserName));
                }
                if (AppProperties.DeviceID != "")
                {
                    parameters.Add("device=" + Uri.EscapeDataString(AppProperties.DeviceID));
                }
            }
            parameters.Add(externalBrowser ? "source=browser" : "source=app");
            return url + (url.Contains("?") ? "&" : "?") + string.Join("&", parameters);
        }
    }
}
