/*
 * Drives the app's main menu page. The constructor maps the resource language onto
 * ConstantsCommon, creates the NavigationControl that all taps go through, and subscribes to
 * messages. Init must run once the page exists, because it looks up the named controls that the
 * overlay handler and ReloadData use. ReloadData fetches the navigation items from the REST
 * service when online, or from the saved file when offline, then builds the menu and shows or
 * hides two nav items. SimpleItem is the bound model for each menu entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamvvm;
using Xamarin.Forms;
using Xamarin.Essentials;
using MasterApp.Resources;
using SkiaSharp;
using DLToolkit.Forms.Controls;

namespace MasterApp
{
    public class MasterAppPageModel : BasePageModel
    {
        public MasterAppPageModel()
        {
            // Any language code other than "de", "en" or "es" falls back to English, so
            // actualLanguage is always set.
            switch (AppResource.AppLanguage) {
                case "de":
                    ConstantsCommon.actualLanguage = ConstantsCommon.AvailableLanguages.de;
                    break;
                case "en":
                    ConstantsCommon.actualLanguage = ConstantsCommon.AvailableLanguages.en;
                    break;
                case "es":
                    ConstantsCommon.actualLanguage = ConstantsCommon.AvailableLanguages.es;
                    break;
                default:
                    ConstantsCommon.actualLanguage = ConstantsCommon.AvailableLanguages.en;
                    break;
            }

            gotoNewsAfterStart = false;

            ItemTappedCommand = new BaseCommand(
                (param) =>
                {
                    // Tapped entries are opened with their own Url, Title and window settings, as
                    // the list menu's entries are; anything other than a SimpleItem is ignored.
                    var item = LastTappedItem as SimpleItem;
                    if (item != null)
                    {
                        nc.TapCommandExecute("webview", item.Url, item.Title, null, 0, item.ShowHeaderFooter, item.OpenNewWindow);
                    }
                });
            // The ItemTappedCommand lambda above only reads nc when it runs, so creating nc here
            // is early enough for it. TapCommand, however, takes nc.TapCommandExecute right away
            // and must come after this line.
            nc = new NavigationControl(this);
            SettingsLocal.Default.NavigationControl = nc;

            TapCommand = new BaseCommand(nc.TapCommandExecute);

            FileHelpers fh = new FileHelpers();
            // The file helper's init is started but not awaited, so the constructor carries on
            // while it runs.
            fh.init().ContinueWith((t1) =>
            {

            });

            SettingsLocal.Default.reloadMenu = true;

            MessagingCenter.Subscribe<string>(this, "messagereceived", (sender) =>
            {
                
            });

            // This handler uses the overlay field that Init assigns, so it only works once Init
            // has run.
            MessagingCenter.Subscribe<object, string>(this, "rootShowOverlay", (sender, arg) =>
            {
                overlay.IsVisible = true;
            });

        }

        NavigationControl nc;
        Network network;
        ContentPage page;
        bool gotoNewsAfterStart;
        StackLayout overlay;
        FlowListView navIconView;
        StackLayout navItemContainer;
        ScrollView navItemScrollView;
        List<NavItemModel> navItems;
        NavItemView nav_1;
        NavItemView nav_2;
        NavItemView nav_3;

        /// <summary>
        /// GetCurrentPage and FindByName need the page to be built and its XAML names ("overlay",
        /// "Navitem_Container", "mainContent", "Navitem_ScrollView", "nav_1" to "nav_3") to exist.
        /// ReloadData depends on these fields.
        /// </summary>
        public void Init()
        {
            page = (ContentPage)this.GetCurrentPage();
            overlay = page.FindByName<StackLayout>("overlay");
            overlay.IsVisible = false;
            navItemContainer = page.FindByName<StackLayout>("Navitem_Container");
            navIconView = page.FindByName<FlowListView>("mainContent");
            navItemScrollView = page.FindByName<ScrollView>("Navitem_ScrollView");

            nav_1 = page.FindByName<NavItemView>("nav_1");
            nav_2 = page.FindByName<NavItemView>("nav_2");
            nav_3 = page.FindByName<NavItemView>("nav_3");

            if (Network.hasConnectivity())
            {
                // When online, this only clears the reloadMenu flag that the constructor set to
                // true.
                if (network == null || SettingsLocal.Default.reloadMenu) SettingsLocal.Default.reloadMenu = false;
            }

            ReloadData();
        }

        public async Task displayAlert()
        {
            // If the user confirms the dialog, the app navigates to the "news" target through
            // gotonews.
            if (await page.DisplayAlert("Neue Nachrichten", "Sollen die News geöffnet werden?", "JA", "NEIN")) gotonews();
        }
        public void gotonews()
        {
            nc.TapCommandExecute("news");
        }

        public async Task ReloadData()
        {
            FileHelpers fh = new FileHelpers();

            var navMenuData = new ObservableCollection<SimpleItem>();

            var menuLoaded = false;
            List<NavItemModel> newNavItems;

            // When online, the fetched list is cached to file only if it is non-empty, but the
            // menu counts as loaded even when it is empty. When offline, a null result from the
            // file leaves menuLoaded false and the menu is not built.
            if (Network.hasConnectivity())
            {
                RestService rs = new RestService();
                newNavItems = await rs.GetAllNavItems();
                if (newNavItems.Count > 0)
                {
                    fh.saveNavItemsToFile(newNavItems);
                }

                menuLoaded = true;
            }
            else
            {
                newNavItems = fh.loadNavItemsFromFile();
                if (newNavItems != null)
                {
                    menuLoaded = true;
                }
            }

            // navItems is replaced on every call, even with a null list from an offline load.
            navItems = newNavItems;

            if (menuLoaded)
            {
                DisplayHelper.createMainMenu(AppProperties.MainMenuType, navIconView, navItemContainer, navItemScrollView, navItems, navMenuData, nc, page);
            }

            // Items is always given a fresh collection: whatever createMainMenu placed in it, or
            // an empty one if the menu wasn't built.
            Items = navMenuData;

            // nav_2 and nav_3 are hidden only when tracking is not allowed and the user name is
            // empty or verification is pending. For example, tracking false with UserName "" hides
            // them, while tracking true always shows them.
            if ((!ConstantsCommon.appTrackingAllowed && AppProperties.UserName == "") || (!ConstantsCommon.appTrackingAllowed && AppProperties.UserIsVerification))
            {
                nav_2.IsVisible = false;
                nav_3.IsVisible = false;
            }
            else
            {
                nav_2.IsVisible = true;
                nav_3.IsVisible = true;
            }

        }

        /// <summary>
        /// Each tap passes its command parameter straight to nc.TapCommandExecute.
        /// </summary>
        public ICommand TapCommand
        {
            get => GetField<ICommand>();
            set => SetField<ICommand>(value);
        }

        //Collection on Page
        public ObservableCollection<SimpleItem> Items
        {
            get => GetField<ObservableCollection<SimpleItem>>();
            set => SetField<ObservableCollection<SimpleItem>>(value);
        }

        public ICommand ItemTappedCommand
        {
            get => GetField<ICommand>();
            set => SetField<ICommand>(value);
        }

        //item of the collection that was tapped latest
        public object LastTappedItem
        {
            get => GetField<object>();
            set => SetField<object>(value);
        }

        //model for the items
        public class SimpleItem : BaseModel
        {
            //Title of the item
            private string title;
            public string Title
            {
                get => title;
                set => SetField(ref title, value);
            }

            //Color of the item
            private Color color;
            public Color Color
            {
                get => color;
                set => SetField(ref color, value);
            }

            private string url;
            public string Url
            {
                get => url;
                set => SetField(ref url, value);
            }

            private string icon;
            public string Icon
            {
                get => icon;
                set => SetField(ref icon, value);
            }

            private int showHeaderFooter;
            /// <summary>
            /// This int and OpenNewWindow are passed unchanged to TapCommandExecute when the entry
            /// is tapped, together with Url and Title.
            /// </summary>
            public int ShowHeaderFooter
            {
                get => showHeaderFooter;
                set => SetField(ref showHeaderFooter, value);
            }

            private int openNewWindow;
            public int OpenNewWindow
            {
                get => openNewWindow;
                set => SetField(ref openNewWindow, value);
            }

        }
    }
}
