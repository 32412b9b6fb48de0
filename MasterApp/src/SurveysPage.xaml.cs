/*
 * Surveys page for SurveysPageModel, which loads its layout, sets localized filter text and hides
 * the navigation bar.
 */
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp {
    public partial class SurveysPage : ContentPage, IBasePage<SurveysPageModel> {
        public SurveysPage() {
            InitializeComponent();
            // Must follow InitializeComponent, which creates FilterLabel.
            SetText();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void SetText() {
            FilterLabel.Text = MasterApp.Resources.AppResource.Filter;
        }
    }
}
