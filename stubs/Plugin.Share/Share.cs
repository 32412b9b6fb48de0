// Stands in for the Plugin.Share package: opening a link in the phone's browser. It prints the
// address it was asked to open.
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class BrowserOptions
    {
        public bool ChromeShowTitle { get; set; }
        public bool UseSafariReaderMode { get; set; }
        public bool UseSafariWebViewController { get; set; }
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static ShareImplementation Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation
    {
        // True when the browser could take the address (an absolute one).
        public Task<bool> OpenBrowser(string url, BrowserOptions options = null)
        {
            Console.WriteLine("[browser] " + url);
            return Task.FromResult(Uri.TryCreate(url, UriKind.Absolute, out _));
        }
    }
}
