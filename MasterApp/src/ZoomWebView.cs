using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The web view of WebViewPage; its platform renderer lets the user pinch-zoom the page.
    /// </summary>
    public class ZoomWebView : WebView
    {
    }
}
