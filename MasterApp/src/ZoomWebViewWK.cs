using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The zoomable web view that iOS renders with WKWebView (WebViewPageModel's useWK).
    /// </summary>
    public class ZoomWebViewWK : WebView
    {
    }
}
