// Stands in for the phone's WebView renderer: loads what a WebView's Source names (http from the
// backend, or a local file), raises Navigating / Navigated, follows tapped links, keeps the
// history for GoBack, and gives the loaded page as text for the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsHost
{
    class WebViewRenderer
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly WebView view;
        readonly Phone phone;
        readonly List<string> history = new List<string>();
        int loads;

        public string Url, State = "empty";
        public List<string> Lines = new List<string>();
        public List<(string text, string href)> Links = new List<(string, string)>();

        public WebViewRenderer(WebView view, Phone phone)
        {
            this.view = view;
            this.phone = phone;
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    LoadSource();
            };
            var controller = (IWebViewController)view;
            controller.GoBackRequested += (s, e) =>
            {
                if (history.Count > 1)
                {
                    history.RemoveAt(history.Count - 1);
                    Load(history[history.Count - 1], WebNavigationEvent.Back);
                }
            };
            controller.ReloadRequested += (s, e) => Load(Url, WebNavigationEvent.Refresh);
            LoadSource();
        }

        void LoadSource()
        {
            if (view.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Load(source.Url, WebNavigationEvent.NewPage);
            else if (view.Source is HtmlWebViewSource html)
                Show(html.BaseUrl, Encoding.UTF8.GetBytes(html.Html ?? ""), "text/html");
        }

        // A finger on a link: the page navigates as if the link had been followed.
        public void Follow(string href) => Load(href, WebNavigationEvent.NewPage);

        async void Load(string url, WebNavigationEvent how)
        {
            int mine = ++loads;
            // A source set twice in a row loads only the last one, as a real view would.
            await Task.Yield();
            if (mine != loads)
                return;
            var navigating = new WebNavigatingEventArgs(how, view.Source, url);
            view.SendNavigating(navigating);
            if (navigating.Cancel || mine != loads)
                return;
            Url = url;
            State = "loading";
            var result = WebNavigationResult.Success;
            try
            {
                var uri = phone.Resolve(url);
                if (uri.Scheme == "about")
                    Show(url, new byte[0], "text/html");
                else if (uri.IsFile)
                    Show(url, File.ReadAllBytes(uri.LocalPath), Path.GetExtension(uri.LocalPath).StartsWith(".htm") ? "text/html" : "file");
                else if (!phone.Online)
                    throw new HttpRequestException("no internet connection");
                else
                {
                    using (var response = await http.GetAsync(uri))
                    {
                        response.EnsureSuccessStatusCode();
                        Show(url, await response.Content.ReadAsByteArrayAsync(), response.Content.Headers.ContentType?.MediaType);
                    }
                }
            }
            catch (Exception e)
            {
                State = "failed: " + e.Message;
                Lines.Clear();
                Links.Clear();
                result = WebNavigationResult.Failure;
            }
            if (mine != loads)
                return;
            if (how == WebNavigationEvent.NewPage && (history.Count == 0 || history[history.Count - 1] != url))
                history.Add(url);
            ((IWebViewController)view).CanGoBack = history.Count > 1;
            view.SendNavigated(new WebNavigatedEventArgs(how, view.Source, url, result));
        }

        /// <summary>
        /// Unlike a real browser view, only the text and the links of an HTML page are kept:
        /// scripts, styles and the head are dropped, and no script ever runs.
        /// </summary>
        void Show(string url, byte[] content, string mediaType)
        {
            Url = url;
            State = "loaded";
            Lines.Clear();
            Links.Clear();
            if (mediaType != "text/html")
            {
                // Content other than HTML is never rendered in this stub; the screen shows only
                // its media type and its length in bytes.
                Lines.Add("(" + (mediaType ?? "file") + ", " + content.Length + " bytes)");
                return;
            }
            var page = phone.Resolve(url);
            var body = Regex.Replace(Encoding.UTF8.GetString(content), @"<(script|style|head)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            foreach (Match m in Regex.Matches(body, @"<a\b[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                Links.Add((Text(m.Groups[2].Value), new Uri(page, WebUtility.HtmlDecode(m.Groups[1].Value)).ToString()));
            body = Regex.Replace(body, @"<(br|/p|/div|/h\d|/li|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            Lines.AddRange(body.Split('\n').Select(Text).Where(l => l.Length > 0));
        }

        static string Text(string html) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
    }
}
