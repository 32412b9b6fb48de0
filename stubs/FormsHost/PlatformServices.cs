// Stands in for the phone's Xamarin.Forms platform (Forms.Init): the services Forms asks the
// platform for (main thread, timers, text sizes, screen size, system styles, image cache store).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly string storeDir;
        static readonly HttpClient http = new HttpClient();

        public PlatformServices(UiThread ui, string storeDir)
        {
            this.ui = ui;
            this.storeDir = storeDir;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is fixed to Light in this stub, while on a real phone Forms reports the
        /// system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new UiTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// These sizes are fixed and both targetElementType and useOldSizes are ignored, while the
        /// Android platform picks sizes that depend on them.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 22;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new Store(storeDir);

        /// <summary>
        /// Only prints the address, where the Android platform hands it to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Console.WriteLine("[phone] the app asked to quit");

        // What a native control would measure: text at about half an em per character, wrapped to
        // the width it is given; other controls their usual phone size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14, padding = 0, height = 40;
            switch (view)
            {
                case Label l: text = l.FormattedText?.ToString() ?? l.Text; fontSize = l.FontSize; height = 0; break;
                case Button b: text = b.Text; fontSize = b.FontSize; padding = 32; height = 48; break;
                case Entry e: text = e.Text ?? e.Placeholder; fontSize = e.FontSize; padding = 16; height = 48; break;
                case Editor ed: text = ed.Text; fontSize = ed.FontSize; padding = 16; height = 0; break;
                case Switch _: return new SizeRequest(new Size(52, 32));
                case ActivityIndicator _: return new SizeRequest(new Size(48, 48));
                case ProgressBar _: return new SizeRequest(new Size(Math.Min(widthConstraint, 200), 4));
                case Image _: return new SizeRequest(new Size(48, 48));
                case Picker p: text = p.SelectedItem?.ToString() ?? p.Title; padding = 16; height = 48; break;
            }
            double charWidth = fontSize * 0.5, lineHeight = fontSize * 1.3;
            double textWidth = (text ?? "").Length * charWidth + padding;
            double width = double.IsInfinity(widthConstraint) ? textWidth : Math.Min(textWidth, widthConstraint);
            int lines = width <= padding ? 1 : (int)Math.Ceiling(textWidth / width);
            return new SizeRequest(new Size(width, Math.Max(height, lines * lineHeight)));
        }

        // The isolated store that Forms keeps downloaded images in: a folder of the app data.
        class Store : IIsolatedStorageFile
        {
            readonly string root;

            public Store(string root) => this.root = root;

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    // The frame clock that drives Forms animations, ticking on the UI thread.
    class UiTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public UiTicker(UiThread ui) => this.ui = ui;

        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 0, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    // The screen: its size follows the `size` command.
    class ScreenInfo : DeviceInfo
    {
        Size size;

        public ScreenInfo(Size size) => Resize(size);

        public void Resize(Size newSize)
        {
            size = newSize;
            CurrentOrientation = size.Width < size.Height ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
            OnPropertyChanged(nameof(ScaledScreenSize));
        }

        public override Size PixelScreenSize => new Size(size.Width * ScalingFactor, size.Height * ScalingFactor);

        public override Size ScaledScreenSize => size;

        /// <summary>
        /// The density is fixed at 2 here, so a 360 by 640 screen counts as 720 by 1280 pixels; a
        /// real device reports its own density.
        /// </summary>
        public override double ScalingFactor => 2;
    }

    // The platform's built-in styles (Device.Styles), all based on the plain label.
    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Each built-in style here is an empty Label style with no setters, while on Android these
        /// styles carry the text size and color of the system's text appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
                dictionary[key] = new Style(typeof(Label));
            return dictionary;
        }
    }
}
