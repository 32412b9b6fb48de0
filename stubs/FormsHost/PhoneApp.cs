// Stands in for the app's phone platform project: its start (settings of the deployment, the
// platform classes registered, `new App()`), what its platform code receives and sends
// (OpenPDF, the back key), the device commands (network, camera, GPS, scanner) and the touches that
// the stand-in control packages (MR.Gestures, FlowListView, Telerik) take.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DLToolkit.Forms.Controls;
using MasterApp;
using MR.Gestures;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using SkiaSharp;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace FormsHost
{
    public partial class Phone
    {
        // The stand-in backend's FTP account and the key app and backend encode data with
        // (stubs/WpServer/seed.json); a deployment sets its own.
        public static string FtpUser = "appftp", FtpPassword = "ftp-pass-7", EncodeKey = "MasterAppKey-42", BearerToken = "stand-in-bearer-token";

        readonly HashSet<RadAutoCompleteView> openSuggestions = new HashSet<RadAutoCompleteView>();
        string sharedDir;

        // The app's settings for its backend at serverUrl (its FTP one port above), its data in
        // dataDir: files/ (the app's own folder), shared_prefs/ (settings), external/ (shared).
        public void Start(string serverUrl, string dataDir)
        {
            ResetSession();
            string s = serverUrl.TrimEnd('/');
            var server = new Uri(s);
            ConstantsCommon.baseURL = ConstantsCommon.survURL = ConstantsCommon.baseWebURL = ConstantsCommon.WP_callback = s;
            ConstantsCommon.URL_LOGIN_REDIRECT = s + "/app-login/";
            ConstantsCommon.URL_News = s + "/news/";
            ConstantsCommon.URL_Feedback = s + "/feedback/";
            ConstantsCommon.URL_Password = s + "/passwort-aendern/";
            ConstantsCommon.URL_PasswordFogotten = s + "/passwort-vergessen/";
            Constants.URL_LMS = s + "/lernportal/";
            Constants.URL_VIDEOPORTAL = s + "/videoportal/";
            ConstantsCommon.FTP_URL = server.Host + ":" + (server.Port + 1);
            ConstantsCommon.FTP_USER = FtpUser;
            ConstantsCommon.FTP_PASS = FtpPassword;
            ConstantsCommon.FTP_SSL = false;
            ConstantsCommon.FTP_REPLACE_URL = s;
            ConstantsCommon.encodeString = EncodeKey;
            ConstantsCommon.bearerToken = BearerToken;
            PCLStorage.FileSystem.LocalStoragePath = Directory.CreateDirectory(Path.Combine(dataDir, "files")).FullName;
            Plugin.Settings.CrossSettings.FilePath = Path.Combine(dataDir, "shared_prefs", "settings.json");
            sharedDir = Path.Combine(dataDir, "external");
            Boot(() => new App(), dataDir);
        }

        // Each start is a new app session: SettingsLocal, the app's per-session state, and the flag
        // of a survey left open start fresh (a second Phone in one process, as in tests, would
        // otherwise see the first one's).
        static void ResetSession()
        {
            ConstantsCommon.returnFromSurvey = false;
            var fresh = new SettingsLocal();
            foreach (var p in typeof(SettingsLocal).GetProperties().Where(p => p.CanWrite))
                p.SetValue(SettingsLocal.Default, p.GetValue(fresh));
        }

        void Register()
        {
            DependencyService.RegisterSingleton<ISpecific>(new Specific(sharedDir));
            DependencyService.RegisterSingleton<IDocumentViewer>(new DocumentViewer());
            DependencyService.RegisterSingleton<ISMedia>(new Media());
            MessagingCenter.Subscribe<object, MessagingModel>(this, "OpenPDF", (sender, m) =>
                Console.WriteLine("[pdf viewer] opens " + (m.text?.Length > 0 ? m.text[0] : "(no file)") + (m.bools?.Length > 0 && m.bools[0] ? ", printing allowed" : "")));
            MessagingCenter.Subscribe<object, string>(this, "PressbackButton", (sender, arg) => SystemBack());
        }

        // The phone's network: wifi, cellular or none.
        public void SetNet(string kind)
        {
            var types = kind == "wifi" ? new[] { ConnectionType.WiFi } : kind == "cellular" ? new[] { ConnectionType.Cellular } : kind == "none" ? new ConnectionType[0] : throw new ArgumentException("net wifi|cellular|none");
            CrossConnectivity.SetConnectionTypes(types);
            Online = types.Length > 0;
            Console.WriteLine("[phone] network: " + kind);
        }

        string RunDevice(string verb, string arg)
        {
            switch (verb)
            {
                case "net":
                    SetNet(arg);
                    return null;
                case "camera":
                    if (!File.Exists(arg))
                        return "! no file " + arg;
                    Plugin.Media.CrossMedia.NextFile = Path.GetFullPath(arg);
                    Console.WriteLine("[camera] shoots next: " + arg);
                    return null;
                case "gps":
                {
                    var args = arg.Split(' ');
                    Plugin.Geolocator.CrossGeolocator.Position = new Plugin.Geolocator.Abstractions.Position { Latitude = double.Parse(args[0], CultureInfo.InvariantCulture), Longitude = double.Parse(args[1], CultureInfo.InvariantCulture) };
                    Console.WriteLine("[gps] fix: " + arg);
                    return null;
                }
                case "scan":
                    return Scan(arg);
            }
            return "! unknown command '" + verb + "' (show, tap, long, type, pick, answer, back, size, sleep, resume, net, camera, gps, scan, quit)";
        }

        // The scanner page on screen sees the QR code in the image.
        string Scan(string png)
        {
            if (!(TopPage() is ZXingScannerPage scanner))
                return "! no scanner on the screen";
            using (var bitmap = SKBitmap.Decode(png)?.Copy(SKColorType.Bgra8888))
            {
                if (bitmap == null)
                    return "! no image " + png;
                var reader = new BarcodeReaderGeneric();
                reader.Options.TryHarder = true;
                var result = reader.Decode(new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
                if (result == null)
                {
                    Console.WriteLine("[camera] no code in " + png);
                    return null;
                }
                Console.WriteLine("[camera] code: " + result.Text);
                scanner.RaiseScanResult(result);
                return null;
            }
        }

        bool TapStub(Element e)
        {
            if (e is Suggestion suggestion)
            {
                openSuggestions.Remove(suggestion.View);
                suggestion.View.SelectSuggestion(suggestion.Item);
                return true;
            }
            if (e is IGestureAwareControl gestures && Listened(e, nameof(gestures.Tapped)))
            {
                gestures.RaiseTapped();
                return true;
            }
            return false;
        }

        bool LongStub(Element e)
        {
            if (e is IGestureAwareControl gestures && Listened(e, nameof(gestures.LongPressing)))
            {
                gestures.RaiseLongPressing();
                return true;
            }
            return false;
        }

        // A gesture view takes a touch only where the app listens for that gesture; otherwise the
        // touch goes on to the view around it.
        static bool Listened(Element view, string gesture)
        {
            for (var type = view.GetType(); type != null; type = type.BaseType)
                if (type.GetField(gesture, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(view) != null)
                    return true;
            return false;
        }

        // Typing into the search field opens its drop-down of suggestions.
        void Typed(Element input)
        {
            if (input is RadAutoCompleteView search)
                openSuggestions.Add(search);
        }

        IEnumerable<Element> StubChildren(Element e)
        {
            if (e is RadAutoCompleteView search && openSuggestions.Contains(search))
                return search.Suggestions.Select(item => new Suggestion(search, item));
            return Enumerable.Empty<Element>();
        }

        static string StubText(Element e) => e is Suggestion s ? s.View.SearchTextOf(s.Item) : null;

        string StubShow(Element e)
        {
            switch (e)
            {
                case Suggestion s: return "  suggestion: " + StubText(s);
                case FlowListView _: return "list{name}:";
                case ZXingScannerPage scanner: return "camera: " + (scanner.IsScanning ? "scanning" : "off");
                default: return null;
            }
        }

        // The views of a FlowListView are its items, each shown on one line.
        bool IsItem(Element e) => e.Parent is FlowListView;

        // A suggestion in a search field's drop-down.
        class Suggestion : Element
        {
            public readonly RadAutoCompleteView View;
            public readonly object Item;

            public Suggestion(RadAutoCompleteView view, object item)
            {
                View = view;
                Item = item;
            }
        }
    }
}
