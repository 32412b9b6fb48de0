/*
 * Fills the navigation bar's four titles from localized resources at construction, then resizes
 * the bar and its four icons each time an "OrientationChange" message arrives. The subscription
 * hands the message's first double to setLayout, which picks sizes from the main page's current
 * height.
 */
using System;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterApp.Resources;
using Xamarin.Essentials;

namespace MasterApp
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NavigationBarView : ContentView
	{
		public NavigationBarView ()
		{
			// Must run first: it creates the named elements that setStaticText and setLayout
			// assign to.
			InitializeComponent ();

			setStaticText();

			MessagingCenter.Subscribe<object, MessagingModel>(this, "OrientationChange", (sender, args) =>
			{
				this.setLayout(args.doubles[0]);
			});
		}

		public void setStaticText() {
			HomeTitle.Text = AppResource.Home;
			QRTitle.Text = AppResource.Quick_Scan;
			SettingsTitle.Text = AppResource.Settings;
			PrivacyTitle.Text = AppResource.DataProt;
		}

		public void setLayout(double width) {
			// Under a page height of 680 the bar is 46 units high with 18-unit icons; a taller
			// page gets the XAML sizes back.
			if(Application.Current.MainPage.Height < 680) {
				container.HeightRequest = 46;

				img_1.WidthRequest = 18;
				img_1.HeightRequest = 18;
				img_1.Margin = new Thickness(0, 8, 0, 0);
				img_2.WidthRequest = 18;
				img_2.HeightRequest = 18;
				img_2.Margin = new Thickness(0, 8, 0, 0);
				img_3.WidthRequest = 18;
				img_3.HeightRequest = 18;
				img_3.Margin = new Thickness(0, 8, 0, 0);
				img_4.WidthRequest = 18;
				img_4.HeightRequest = 18;
				img_4.Margin = new Thickness(0, 8, 0, 0);
			}
			else {
				// A height of exactly 680 lands here, giving a 66-unit bar with 26-unit icons and
				// a 12-unit top margin.
				container.HeightRequest = 66;
				foreach (var img in new[] { img_1, img_2, img_3, img_4 }) {
					img.WidthRequest = 26;
					img.HeightRequest = 26;
					img.Margin = new Thickness(0, 12, 0, 0);
				}
			}
		}
	}
}
