/*
 * A menu entry showing a title, an icon for top-level entries, and an up/down arrow when it has
 * children. Tapping a parent toggles its open state and broadcasts its ID; tapping a leaf asks the
 * shared navigation control to open a survey or web view.
 */
using System;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalNavItem : ContentView
    {
        private NavItemModel navItem;
        /// <summary>
        /// Starts false, so a new parent entry shows "down.png".
        /// </summary>
        private bool opened = false;

        public HorizontalNavItem(string title,string url,string icon, NavItemModel ni)
        {
            InitializeComponent();

            // Only entries with menu_item_parent 0 get the icon.
            if (ni.menu_item_parent == 0)
            {
                Icon.Source = icon;
            }

            Label.Text = title;
            navItem = ni;
            // navItem must be assigned first, because setState reads hasChildren.
            setState();
        }

        public void setState()
        {
            if (navItem.hasChildren)
            {
                Arrow.IsVisible = true;
                if (opened)
                    Arrow.Source = "up.png";
                else
                    Arrow.Source = "down.png";
            }
            else
                Arrow.IsVisible = false;
        }

        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            if (navItem.hasChildren)
            {
                opened = !opened;
                setState();
                // The ID goes out as a string sender (e.g. 12 becomes "12") under the message
                // "navItemTapped".
                MessagingCenter.Send(navItem.ID + "", "navItemTapped");
            }
            else
            {
                if(navItem.meta_name=="nachweis_1")
                    SettingsLocal.Default.NavigationControl
                    .TapCommandExecute("survey_2");
                else                
                    SettingsLocal.Default.NavigationControl
                   .TapCommandExecute("webview", navItem.url, navItem.title, null,0,navItem.show_header_footer,navItem.open_new_window);
            }

        }

        /// <summary>
        /// Position 1 pads the top, 3 pads the bottom, and 2 pads neither; other values leave the
        /// padding unchanged.
        /// </summary>
        public void setSubmenu(int position)
        {
            Icon_Container.BackgroundColor = Color.Transparent;
            switch (position)
            {
                case 1:
                    Container.Padding = new Thickness(2, 2, 2, 0);
                    break;
                case 2:
                    Container.Padding = new Thickness(2, 0, 2, 0);
                    break;
                case 3:
                    Container.Padding = new Thickness(2, 0, 2, 2);
                    break;

            }
        }

        public bool IsOpened()
        {
            return opened;
        }

        /// <summary>
        /// Unlike a tap, this sends no message.
        /// </summary>
        public void setOpened(bool opened)
        {
            this.opened = opened;
            setState();
        }

    }
}
