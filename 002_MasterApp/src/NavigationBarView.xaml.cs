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
			InitializeComponent ();

			// Replaces the fixed XAML label texts with localized resources.
			setStaticText();

			MessagingCenter.Subscribe<object, MessagingModel>(this, "OrientationChange", (sender, args) =>
			{
				// The width from doubles[0] is passed on, but setLayout decides by the main page
				// height alone.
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
			// Only shrinks, never restores: once the page height is under 680, the 46-unit bar
			// with 18-unit icons stays even if a later orientation change makes the page taller.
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
		}
	}
}
