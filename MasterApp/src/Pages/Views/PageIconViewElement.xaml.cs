/*
 * Displays one page's icon tile, sets its image and reports clicks on it. setIcon shows a
 * placeholder unless the page has an icon value. downloadFileAsync fetches a remote file to a
 * local path and shows it only if the download succeeds. The selection border is applied in
 * setIcon rather than in the constructor, so callers must run setIcon before the first icon
 * appears highlighted. A click publishes "PageIconClicked" with the page's title, page number and
 * section.
 */
using MasterApp.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageIconViewElement : ContentView
    {
        private PageModel page;
        public int pageID;
        private FileHelpers fh;
        private bool isFirst;
        private int survey_id;

        public PageIconViewElement(PageModel model, bool isFirst, int sid)
        {
            InitializeComponent();
            page = model;
            pageID = model.page;
            this.isFirst = isFirst;
            survey_id = sid;
            fh = new FileHelpers();
        }

        public async Task setIcon()
        {
            // The placeholder is set first, so a null or empty icon value still shows an image.
            icon.Source = "placeholder.png";
            if (!string.IsNullOrEmpty(page.icon))
            {
                icon.Source = page.icon;
            }
            showImageBorder(isFirst);
        }

        public async Task<bool> downloadFileAsync(string remoteURL, string localURL)
        {
            //try to download the file once, on failure delete the local file
            if (await fh.getNetwork().downloadFileAsync(remoteURL, localURL, true))
            {
                icon.Source = localURL;
                return true;
            }
            else
            {
                // On failure the file at localURL is deleted and icon.Source keeps its previous
                // value.
                await fh.deleteFile(localURL);
            }
            return false;
        }

        public void pageIconClicked(object sender, EventArgs e)
        {
            //Click on pageicon

            MessagingCenter.Send<object, MessagingModel>(this, "PageIconClicked", new MessagingModel(new bool[0], new string[] { page.title }, new long[] { page.page, page.section }, new double[0]));

        }

        public void showImageBorder(bool show)
        {
            //show border around the picture
            if (show)
            {
                ImageBorder.BackgroundColor = Constants.colorOBMETRASelected;
            }
            else
            {
                ImageBorder.BackgroundColor = Color.Transparent;
            }
        }
    }
}
