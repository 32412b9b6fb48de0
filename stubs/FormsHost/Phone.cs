// Stands in for the phone itself, the part its platform project plays: starts the app on the
// Forms platform stand-in, shows pages (appearing, size, dialogs), feeds typed commands in as
// touches and keys, and prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public partial class Phone
    {
        readonly UiThread ui = new UiThread();
        readonly List<object> dialogs = new List<object>();
        readonly Dictionary<WebView, WebViewRenderer> webViews = new Dictionary<WebView, WebViewRenderer>();
        readonly HashSet<NavigationPage> navigationPages = new HashSet<NavigationPage>();
        Application app;
        ScreenInfo screen;
        Page shown;
        bool background;

        // The folder the app's own files (images, local web pages) are found in.
        public string AssetDir = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Whether the phone's network reaches anything (the `net` command).
        public bool Online = true;

        // How long a command may keep the app busy before the screen is printed anyway.
        public int MaxWaitMs = 30000;

        // What the phone's devices and the app printed while the last command ran.
        public string Output { get; private set; } = "";

        void Boot(Func<Application> createApp, string dataDir)
        {
            Tee.Install();
            ui.Invoke(() =>
            {
                // A new phone: no subscriber of an app started earlier in this process hears it.
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Device.PlatformServices = new PlatformServices(ui, Path.Combine(dataDir, "forms-cache"));
                // The screen is fixed at 400 by 800 until a `size` command changes it; a real
                // device reports its own display size.
                Device.Info = screen = new ScreenInfo(new Size(400, 800));
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => OpenDialog(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => OpenDialog(args));
                Register();
                app = createApp();
                app.DescendantAdded += (s, e) => Attach(e.Element);
                AttachTree(app.MainPage);
                app.MainPage.Layout(new Rectangle(0, 0, screen.ScaledScreenSize.Width, screen.ScaledScreenSize.Height));
                ShowTop();
                app.SendStart();
                return 0;
            });
            Settle();
        }

        public string Execute(string command)
        {
            lock (Tee.Captured)
                Tee.Captured.Clear();
            string note;
            try
            {
                note = ui.Invoke(() => Run(command.Trim()));
            }
            catch (Exception e)
            {
                // An exception thrown by the app or by the command's own lookup becomes a "!"
                // note, and the phone carries on. On a real phone, an unhandled exception on the
                // UI thread ends the app.
                note = "! " + e.Message;
            }
            Settle();
            Output = Tee.Captured.ToString();
            return (note == null ? "" : note + "\n") + Screen();
        }

        string Run(string command)
        {
            var parts = command.Split(' ', 2);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
            if (background && new[] { "tap", "long", "type", "pick", "answer", "back" }.Contains(verb))
                return "! the app is in the background (resume)";
            if (dialogs.Count > 0 && new[] { "tap", "long", "type", "pick" }.Contains(verb))
                return "! a dialog is open: answer it (or back)";
            switch (verb)
            {
                case "show":
                case "":
                    return null;
                case "tap":
                    return Touch(Find(rest), false);
                case "long":
                    return Touch(Find(rest), true);
                case "type":
                {
                    var args = rest.Split(' ', 2);
                    var input = Find(args[0]);
                    string text = args.Length > 1 ? args[1] : "";
                    if (!(input is InputView field))
                        return "! " + args[0] + " takes no text";
                    // The whole text is set in one step, so TextChanged fires once with the full
                    // value rather than once per keystroke as with a real keyboard. Completed, or
                    // the search button press, then follows at once, as if the return key had been
                    // pressed.
                    field.Text = text;
                    Typed(input);
                    if (input is Entry entry)
                        entry.SendCompleted();
                    else if (input is Editor editor)
                        editor.SendCompleted();
                    else if (input is SearchBar search)
                        ((ISearchBarController)search).OnSearchButtonPressed();
                    return null;
                }
                case "pick":
                {
                    var args = rest.Split(' ', 2);
                    if (!(Find(args[0]) is Picker picker))
                        return "! " + args[0] + " is no picker";
                    int index = picker.Items.IndexOf(args.Length > 1 ? args[1] : "");
                    if (index < 0)
                        return "! " + args[0] + " has no item '" + (args.Length > 1 ? args[1] : "") + "'";
                    // The item is selected directly, with no picker dialog shown first as on a
                    // real phone.
                    picker.SelectedIndex = index;
                    return null;
                }
                case "answer":
                    return Answer(rest);
                case "back":
                    if (dialogs.Count > 0)
                        return Dismiss();
                    MessagingCenter.Send<object, string>(this, "BackButtonPressed", "");
                    return null;
                case "size":
                {
                    var args = rest.Split(' ');
                    var size = new Size(double.Parse(args[0]), double.Parse(args[1]));
                    screen.Resize(size);
                    app.MainPage.Layout(new Rectangle(Point.Zero, size));
                    shown?.Layout(new Rectangle(Point.Zero, size));
                    return null;
                }
                case "sleep":
                    background = true;
                    app.SendSleep();
                    return null;
                case "resume":
                    background = false;
                    app.SendResume();
                    return null;
                default:
                    return RunDevice(verb, rest);
            }
        }

        // The system back handling that the app hands the key on to: the page stack steps back,
        // or at its root the app goes to the background.
        void SystemBack()
        {
            if (app.MainPage.SendBackButtonPressed())
                return;
            Console.WriteLine("[phone] back at the root: the app goes to the background (resume brings it back)");
            background = true;
            app.SendSleep();
        }

        void OpenDialog(object args)
        {
            dialogs.Add(args);
            ui.Waiting++;
        }

        void CloseDialog(object args)
        {
            dialogs.Remove(args);
            ui.Waiting--;
        }

        string Answer(string button)
        {
            if (dialogs.Count == 0)
                return "! no dialog is open";
            var top = dialogs[dialogs.Count - 1];
            var alert = top as AlertArguments;
            var sheet = top as ActionSheetArguments;
            var buttons = alert != null ? new[] { alert.Accept, alert.Cancel } : sheet.Buttons.Concat(new[] { sheet.Cancel, sheet.Destruction });
            string pressed = buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (pressed == null)
                return "! the dialog has no button '" + button + "'";
            CloseDialog(top);
            if (alert != null)
                alert.SetResult(pressed == alert.Accept);
            else
                sheet.SetResult(pressed);
            return null;
        }

        // The back key on an open dialog cancels it, as on Android.
        string Dismiss()
        {
            var top = dialogs[dialogs.Count - 1];
            CloseDialog(top);
            if (top is AlertArguments alert)
                alert.SetResult(false);
            else
                ((ActionSheetArguments)top).SetResult(null);
            return null;
        }

        // A finger on the element: the nearest element from there outwards that reacts to a tap
        // (or a long press) gets it.
        string Touch(Element target, bool longPress)
        {
            if (target is WebLink link)
            {
                link.Renderer.Follow(link.Href);
                return null;
            }
            for (var e = target; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsEnabled)
                    return "! " + Describe(target) + " is disabled";
                if (longPress)
                {
                    if (LongStub(e))
                        return null;
                    continue;
                }
                if (TapStub(e))
                    return null;
                switch (e)
                {
                    case Button button:
                        button.SendClicked();
                        return null;
                    // Only a recognizer that needs a single tap fires here. A view whose only tap
                    // recognizer needs two taps gets nothing from `tap`, while on a real screen a
                    // quick double tap would fire it.
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == 1) is TapGestureRecognizer tap:
                        tap.SendTapped(view);
                        return null;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return null;
                    case Cell cell when cell.Parent is ListView list:
                        list.NotifyRowTapped(list.TemplatedItems.IndexOf(cell), cell);
                        return null;
                }
            }
            return "! nothing reacts to a " + (longPress ? "long press" : "tap") + " on " + Describe(target);
        }

        // The element a command names: by x:Name first, then by its text or image source (exact,
        // any case, part).
        Element Find(string what)
        {
            var all = new List<(Element element, string text)>();
            Collect(TopPage(), all);
            // "name#n": the n-th element of that x:Name (module views name their fields alike).
            var hash = what.LastIndexOf('#');
            if (hash > 0 && int.TryParse(what.Substring(hash + 1), out var n))
                return all.Where(x => NameOf(x.element) == what.Substring(0, hash)).Skip(n - 1).FirstOrDefault().element
                    ?? throw new ArgumentException("no element " + what + " on the screen");
            var found = all.FirstOrDefault(x => NameOf(x.element) == what).element
                ?? all.FirstOrDefault(x => x.text == what).element
                ?? all.FirstOrDefault(x => string.Equals(x.text, what, StringComparison.OrdinalIgnoreCase)).element
                ?? all.FirstOrDefault(x => what.Length > 0 && x.text != null && x.text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0).element;
            return found ?? throw new ArgumentException("nothing named or reading '" + what + "' on the screen");
        }

        void Collect(Element e, List<(Element, string)> all)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            Attach(e);
            all.Add((e, TextOf(e)));
            if (e is WebView web && webViews.TryGetValue(web, out var renderer))
                all.AddRange(renderer.Links.Select(l => ((Element)new WebLink(renderer, l.href), l.text)));
            foreach (var child in Children(e))
                Collect(child, all);
        }

        // A link on a loaded web page, found by its text.
        class WebLink : Element
        {
            public readonly WebViewRenderer Renderer;
            public readonly string Href;

            public WebLink(WebViewRenderer renderer, string href)
            {
                Renderer = renderer;
                Href = href;
            }
        }

        IEnumerable<Element> Children(Element e)
        {
            if (e is ListView list && !list.IsGroupingEnabled)
                return list.TemplatedItems.Cast<Element>();
            if (e is ViewCell cell)
                return cell.View == null ? new Element[0] : new[] { cell.View };
            return ((IElementController)e).LogicalChildren.Concat(StubChildren(e));
        }

        static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l: return l.FormattedText?.ToString() ?? l.Text;
                case Button b: return b.Text;
                case InputView i: return i.Placeholder;
                case TextCell c: return c.Text;
                case Picker p: return p.Title;
                case Image i: return (i.Source as FileImageSource)?.File ?? (i.Source as UriImageSource)?.Uri?.ToString();
                default: return StubText(e);
            }
        }

        static string NameOf(Element e) => string.IsNullOrEmpty(e.StyleId) ? null : e.StyleId;

        static string Describe(Element e) => NameOf(e) ?? TextOf(e) ?? e.GetType().Name;

        Page TopPage()
        {
            var modals = app.MainPage.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            return page;
        }

        // The platform's part in showing a page: it is live (platform enabled), gets its size, and
        // the page it covers disappears while it appears.
        void ShowTop()
        {
            var top = TopPage();
            if (top == shown)
                return;
            shown?.SendDisappearing();
            shown = top;
            AttachTree(top);
            top.Layout(new Rectangle(Point.Zero, screen.ScaledScreenSize));
            top.SendAppearing();
        }

        void AttachTree(Element e)
        {
            Attach(e);
            foreach (var child in ((IElementController)e).LogicalChildren)
                AttachTree(child);
        }

        void Attach(Element e)
        {
            if (e is VisualElement v)
                v.IsPlatformEnabled = true;
            if (e is NavigationPage navigation && navigationPages.Add(navigation))
            {
                navigation.Pushed += (s, a) => ShowTop();
                navigation.Popped += (s, a) => ShowTop();
                navigation.PoppedToRoot += (s, a) => ShowTop();
            }
            if (e is WebView web && !webViews.ContainsKey(web))
                webViews[web] = new WebViewRenderer(web, this);
        }

        // Lets the app finish what the command started, then shows the page now on top (a modal
        // page pushed meanwhile included).
        void Settle()
        {
            for (int i = 0; i < 3; i++)
            {
                ui.WaitIdle(MaxWaitMs);
                if (ui.Invoke(() => { var before = shown; ShowTop(); return before == shown; }))
                    break;
            }
        }

        public Uri Resolve(string url) => new Uri(new Uri(AssetDir + Path.DirectorySeparatorChar), url ?? "");

        public string Screen() => ui.Invoke(() =>
        {
            var text = new StringBuilder();
            var page = TopPage();
            text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) + (background ? " (app in background)" : "") + " ==");
            Print(page, text, "");
            for (int i = dialogs.Count - 1; i >= 0; i--)
            {
                if (dialogs[i] is AlertArguments alert)
                    text.AppendLine("alert: " + alert.Title + " | " + alert.Message + "  [" + string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
                else if (dialogs[i] is ActionSheetArguments sheet)
                    text.AppendLine("sheet: " + sheet.Title + "  [" + string.Join("] [", new[] { sheet.Destruction }.Concat(sheet.Buttons).Concat(new[] { sheet.Cancel }).Where(b => b != null)) + "]");
                if (i > 0)
                    text.AppendLine("(covers:)");
            }
            return text.ToString();
        });

        // One line per visible element that shows something; list items as one line each.
        void Print(Element e, StringBuilder text, string indent, bool inItem = false)
        {
            if (e == null || e is VisualElement v && !v.IsVisible)
                return;
            Attach(e);
            if (!inItem && (e is Cell || IsItem(e)))
            {
                var parts = new StringBuilder();
                Print(e is ViewCell viewCell ? viewCell.View : e is Cell ? null : e, parts, "", true);
                string line = string.Join(" | ", parts.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
                if (e is TextCell textCell)
                    line = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail);
                text.AppendLine(indent + "- " + line);
                return;
            }
            string name = NameOf(e) == null ? "" : " " + NameOf(e);
            string shows = Show(e);
            if (shows != null)
                text.AppendLine(indent + shows.Replace("{name}", name));
            if (e is WebView web && webViews.TryGetValue(web, out var renderer))
            {
                text.AppendLine(indent + "web" + name + ": " + renderer.Url + " (" + renderer.State + ")");
                foreach (var line in renderer.Lines)
                    text.AppendLine(indent + "  | " + line);
                foreach (var link in renderer.Links)
                    text.AppendLine(indent + "  link: " + link.text + " -> " + link.href);
            }
            foreach (var child in Children(e))
                Print(child, text, shows?.StartsWith("list") == true ? indent + "  " : indent, inItem);
        }

        string Show(Element e)
        {
            switch (e)
            {
                case Label l: return "label{name}: " + TextOf(l);
                case Button b: return "button{name}: " + b.Text + (b.IsEnabled ? "" : " (disabled)");
                case Entry en: return "entry{name}: " + (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text) + (string.IsNullOrEmpty(en.Placeholder) ? "" : " (placeholder " + en.Placeholder + ")");
                case Editor ed: return "editor{name}: " + ed.Text;
                case SearchBar sb: return "search{name}: " + sb.Text + (string.IsNullOrEmpty(sb.Placeholder) ? "" : " (placeholder " + sb.Placeholder + ")");
                case Picker p: return "picker{name}: " + (p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "(" + p.Title + ")") + "  items: " + string.Join(" | ", p.Items);
                case Switch s: return "switch{name}: " + (s.IsToggled ? "on" : "off");
                case Image i: return "image{name}: " + ImageText(i.Source);
                case ActivityIndicator a: return a.IsRunning ? "busy{name}" : null;
                case ProgressBar pb: return "progress{name}: " + Math.Round(pb.Progress * 100) + "%";
                case ListView _: return "list{name}:";
                default: return StubShow(e);
            }
        }

        // An image's source; a file the phone does not have shows as missing.
        string ImageText(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file when string.IsNullOrEmpty(file.File): return "(none)";
                case FileImageSource file: return file.File + (File.Exists(Resolve(file.File).LocalPath) ? "" : " (missing)");
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return "(" + source.GetType().Name + ")";
            }
        }

        // The console's output goes on to the terminal and is also kept for Phone.Output.
        class Tee : TextWriter
        {
            public static readonly StringBuilder Captured = new StringBuilder();
            static bool installed;
            readonly TextWriter inner;

            Tee(TextWriter inner) => this.inner = inner;

            public static void Install()
            {
                if (installed)
                    return;
                installed = true;
                Console.SetOut(new Tee(Console.Out));
            }

            public override Encoding Encoding => inner.Encoding;

            public override void Write(char value)
            {
                inner.Write(value);
                lock (Captured)
                    Captured.Append(value);
            }

            public override void Write(string value)
            {
                inner.Write(value);
                lock (Captured)
                    Captured.Append(value);
            }
        }
    }
}
