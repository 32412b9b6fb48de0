/*
 * Displays one page's icon tile and reports clicks on it. The constructor stores the page model,
 * copies its page number into the public pageID and applies the selection border right away, so
 * the first page starts highlighted. A click publishes a "PageIconClicked" message through
 * MessagingCenter with the page's title, page number and section.
 */
using MasterApp.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DummyPageIconViewElement : ContentView
    {
        private PageModel page;
        public int pageID;
        private FileHelpers fh;
        private bool isFirst;
        private int survey_id;

        public DummyPageIconViewElement(PageModel model, bool isFirst, int sid)
        {
            InitializeComponent();
            page = model;
            pageID = model.page;
            this.isFirst = isFirst;
            survey_id = sid;
            // The border is set during construction, so no later call is needed for the first icon
            // to appear selected.
            showImageBorder(isFirst);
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
