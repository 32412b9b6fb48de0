using MasterApp.Resources;
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp
{
    //The pagemodel has the data that defined what should be displayed and how it should be displayed
    public partial class WebViewPage : ContentPage, Xamvvm.IBasePage<WebViewPageModel>
    {
        public WebViewPage()
        {
            InitializeComponent();
			SetTextes();
            // Hides the system navigation bar because the coloured header supplies its own back
            // button and close icon.
            NavigationPage.SetHasNavigationBar(this, false);
        }

		private void SetTextes()
		{
			// Replaces the XAML placeholder label with the localized text; must run after
			// InitializeComponent, which creates backButton.
			this.backButton.Text = AppResource.back;
		}

        public void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
