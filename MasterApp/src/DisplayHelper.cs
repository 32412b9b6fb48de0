using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DLToolkit.Forms.Controls;
using MasterApp.Pages.Views;
using MasterApp.Resources;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using static MasterApp.MasterAppPageModel;

namespace MasterApp
{
    public static class DisplayHelper
    {
        /// <summary>
        /// Builds the home menu from the nav items. Type 0: every entry becomes a tile of the
        /// FlowListView (navMenuData). Type 1: a list of HorizontalNavItems, each top entry followed
        /// by its hidden children, which a tap on the entry shows or hides (one entry open at a time).
        /// </summary>
        public static void createMainMenu(int menuType, FlowListView navIconView, StackLayout navItemContainer, ScrollView navItemScrollView, List<NavItemModel> navItems, ObservableCollection<SimpleItem> navMenuData, NavigationControl nc, ContentPage page)
        {
            navIconView.IsVisible = menuType == 0;
            navItemScrollView.IsVisible = menuType == 1;
            navItemContainer.Children.Clear();

            if (menuType == 0)
            {
                foreach (NavItemModel ni in navItems)
                {
                    navMenuData.Add(new SimpleItem { Title = ni.title, Url = ni.url, Icon = ni.icon, ShowHeaderFooter = ni.show_header_footer, OpenNewWindow = ni.open_new_window });
                }
                return;
            }

            var entries = new Dictionary<string, HorizontalNavItem>();
            var children = new Dictionary<string, List<HorizontalNavItem>>();
            foreach (NavItemModel ni in navItems)
            {
                if (ni.menu_item_parent != 0)
                    continue;
                List<NavItemModel> subs = navItems.FindAll(c => c.menu_item_parent == ni.ID);
                ni.hasChildren = subs.Count > 0;
                var entry = new HorizontalNavItem(ni.title, ni.url, ni.icon, ni);
                navItemContainer.Children.Add(entry);
                entries[ni.ID + ""] = entry;
                children[ni.ID + ""] = new List<HorizontalNavItem>();
                for (int i = 0; i < subs.Count; i++)
                {
                    var sub = new HorizontalNavItem(subs[i].title, subs[i].url, subs[i].icon, subs[i]) { IsVisible = false };
                    sub.setSubmenu(i == 0 ? 1 : (i == subs.Count - 1 ? 3 : 2));
                    navItemContainer.Children.Add(sub);
                    children[ni.ID + ""].Add(sub);
                }
            }

            // The menu is rebuilt on every reload, so the previous build's handler is dropped first.
            MessagingCenter.Unsubscribe<string>(navItemContainer, "navItemTapped");
            MessagingCenter.Subscribe<string>(navItemContainer, "navItemTapped", (id) =>
            {
                foreach (var e in entries)
                {
                    if (e.Key != id)
                        e.Value.setOpened(false);
                    foreach (HorizontalNavItem sub in children[e.Key])
                        sub.IsVisible = e.Value.IsOpened();
                }
            });
        }

        /// <summary>
        /// Pushes the scanner page; the first code read closes it and is handled by openQRCode.
        /// </summary>
        public static async Task showQRScanner(ContentPage currentPage, ContentPage page, NavigationControl nc)
        {
            var scanner = new ZXingScannerPage();
            scanner.OnScanResult += (result) =>
            {
                scanner.IsScanning = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await currentPage.Navigation.PopAsync();
                    await openQRCode(result.Text, currentPage, nc);
                });
            };
            await currentPage.Navigation.PushAsync(scanner);
        }

        /// <summary>
        /// Opens the module that a code names on the survey page, or says that the code opens nothing.
        /// </summary>
        public static async Task openQRCode(string code, ContentPage page, NavigationControl nc)
        {
            AppURLModel m = parseQRCode(code);
            if (m == null)
            {
                await page.DisplayAlert(AppResource.Quick_Scan, AppResource.Err_QR_code_unknown, AppResource.OK);
                return;
            }
            await nc.TapCommandExecute("surveyPages", "", "", new MessagingModel { text = new[] { "openModule" }, longs = new long[] { m.sid, m.mid, m.install }, extraObjects = new object[] { m } });
        }

        /// <summary>
        /// Reads a Quick-Scan code of the form QR_URL_Scheme://module?sid=S&amp;mid=M[&amp;install=I][&amp;check_access=C]
        /// (install defaults to 0, check_access to 1: the backend checks the user's access).
        /// Another scheme, or a code without a numeric sid and mid, gives null.
        /// </summary>
        public static AppURLModel parseQRCode(string code)
        {
            Uri uri;
            if (!Uri.TryCreate(code ?? "", UriKind.Absolute, out uri) || uri.Scheme != ConstantsCommon.QR_URL_Scheme.ToLowerInvariant())
                return null;

            var values = new Dictionary<string, int> { { "install", 0 }, { "check_access", 1 } };
            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
            {
                string[] kv = pair.Split('=');
                int v;
                if (kv.Length == 2 && int.TryParse(Uri.UnescapeDataString(kv[1]), out v))
                    values[kv[0]] = v;
            }
            if (!values.ContainsKey("sid") || !values.ContainsKey("mid"))
                return null;
            return new AppURLModel { sid = values["sid"], mid = values["mid"], install = values["install"], check_access = values["check_access"] };
        }

        /// <summary>
        /// The startup message (ConstantsCommon.showHideStartupMessageDialogue), shown once on the
        /// given page.
        /// </summary>
        public static async Task showHideMessageAlert(ContentPage page)
        {
            await page.DisplayAlert("", AppResource.Startup_Message, AppResource.OK);
        }
    }
}
