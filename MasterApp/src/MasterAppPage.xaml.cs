/*
 * Sets up a Xamarin.Forms page with the navigation bar hidden and three navigation items filled
 * with localized text. OnSizeAllocated tracks the last size and, when the width changes, sends an
 * "OrientationChange" message and calls setLayout. setLayout chooses compact or tall sizes from
 * the main page height.
 */
using MasterApp.Resources;
using System;
using Xamarin.Forms;

namespace MasterApp
{
    public partial class MasterAppPage : ContentPage, Xamvvm.IBasePage<MasterAppPageModel>
    {
		StackLayout stackLayout;

        public MasterAppPage()
        {
            InitializeComponent();
            setText();
            NavigationPage.SetHasNavigationBar(this, false);

            stackLayout = this.FindByName<StackLayout>("stack_layout");

            // On iOS the stack layout's margin is cleared; other platforms keep their existing
            // margin.
            if (Device.OS == TargetPlatform.iOS)
            {
                stackLayout.Margin = new Thickness(0, 0, 0, 0);
            }

            try
            {
                Image myImage = this.FindByName<Image>("myimage");
            }
            catch (Exception)
            {
            }
        }

        void setText()
        {
            nav_1.SetTextParameter(AppResource.MOLA);
            nav_2.SetTextParameter(AppResource.Videoportal);
            nav_3.SetTextParameter(AppResource.Learning_Portal);
        }

		double _width;
		double _height;

		protected override void OnSizeAllocated(double width, double height)
		{
			// The old width is saved before the fields update, so it can still be compared
			// afterwards.
			var tempWidth = _width;
			base.OnSizeAllocated(width, height);
			// An unchanged size returns early, so the message and layout pass run only on a real
			// change.
			if (_width == width && _height == height)
				return;
			_width = width;
			_height = height;

			if (tempWidth == -1)
				return;

			if (width != tempWidth)
			{
				// The bool is true in portrait (width < height, e.g. 400x800); the string and long
				// arrays are empty.
				MessagingCenter.Send<object, MessagingModel>(this, "OrientationChange", new MessagingModel(new[] { width < height }, new string[0], new long[0], new[] { width, height }));
                setLayout(width);
			}
		}

        public void setLayout(double width)
        {
            var mainPageHeight = Application.Current.MainPage.Height;

            // Pages under 680 units high get 40-unit navigation rows and 60-unit list rows; taller
            // pages use 80.
            if (mainPageHeight < 680)
            {
                stickyNavigation.HeightRequest = 160;
                nav_1.HeightRequest = 40;
                nav_2.HeightRequest = 40;
                nav_3.HeightRequest = 40;
                header.HeightRequest = 54;
                AbsoluteLayout.SetLayoutBounds(header_logo, new Rectangle(.5, .5, 100, 40));
                mainContent.FlowColumnMinWidth = 300;
                mainContent.RowHeight = 60;
            }
            else
            {
                nav_1.HeightRequest = 80;
                nav_2.HeightRequest = 80;
                nav_3.HeightRequest = 80;
                mainContent.RowHeight = 80;
                stickyNavigation.HeightRequest = 265;
            }

            // This replaces the compact branch's 300, e.g. 380 for a 400-wide page.
            mainContent.FlowColumnMinWidth = width - 20;

            // The background only grows, to at least the page width and 40% of page height (320
            // for 800).
            if (BackgroundImage.Width < width)
            {
                BackgroundImage.WidthRequest = width;
            }

            if (BackgroundImage.Height < (mainPageHeight / 2.5))
            {
                BackgroundImage.HeightRequest = mainPageHeight / 2.5;
            }

        }
    }
}
