/*
 * Builds a module card from a ModuleModel, filling the title, text, link and preview image, and on
 * tap asks the shared navigation control to open the module's URL and title as a "webview".
 */
using FFImageLoading.Forms;
using MR.Gestures;
using Plugin.Share.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MasterApp.Pages.Views.Modules
{
    public partial class ShowHTMLLinkModuleView : Xamarin.Forms.ContentView
    {
        public ModuleModel model;
        public bool uiCreated = false;

        public ShowHTMLLinkModuleView(ModuleModel m, bool createUI = true)
        {		
			
			this.uiCreated = createUI;

			InitializeComponent();

			model = m;

			// An empty or hidden title collapses the label to zero height instead of hiding it; a
			// null title is not equal to "" and falls to the else branch.
			if(model.title == "" || model.showTitle == 0)
			{
				moduleTitle.HeightRequest = 0;
			}
			else
			{
				moduleTitle.Text = model.title;
			}

            if (model.text == "")
			{
				moduleText.HeightRequest = 0;
			}
			else
			{
				moduleText.Text = model.text;
			}

			// With no URL, the link label keeps whatever text the XAML gives it.
			if (model.extra.url != null)
			{
				moduleLink.Text = model.extra.url;
			}


			moduleContent.Tapped += moduleTapped;



			// setup image
			if (model.extra.preview_image != null)
			{
				image.Source = model.extra.preview_image;
				image.IsVisible = true;
			}

        }

        public void moduleTapped(object s, TapEventArgs e)
        {
			
			BrowserOptions options = new BrowserOptions
			{
				ChromeShowTitle = false,
				UseSafariReaderMode = false,
				UseSafariWebViewController = true,
			};


            // The URL is passed as-is, even when null.
            SettingsLocal.Default.NavigationControl.
                           TapCommandExecute("webview",
                                             model.extra.url, model.title,
                                             new MessagingModel{bools = new bool[]{false, true}, text = new string[] { "module"}});

        }
    }
}
