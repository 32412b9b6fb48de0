/*
 * Backs a page that shows a caption and a navigation bar. The constructor binds TapCommand to the
 * tap handler of the shared NavigationControl from local settings. Init must run once the page
 * exists: it finds the "title" label and "navBar" view by name, sets the caption, and sizes the
 * bar to the main page width.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp.Pages
{
    public class ImprintPageModel : BasePageModel
    {
        public ImprintPageModel()
        {
            this.nc = SettingsLocal.Default.NavigationControl;

            this.TapCommand = new BaseCommand(this.nc.TapCommandExecute);
        }

        public void Init(string title)
        {
            this.page = (ContentPage)this.GetCurrentPage();
            Label caption = this.page.FindByName<Label>("title");
            this.navBar = this.page.FindByName<NavigationBarView>("navBar");
            caption.Text = title;
            this.navBar.setLayout(Application.Current.MainPage.Width);
        }

        #region Properties

        NavigationControl nc;
        ContentPage page;
        NavigationBarView navBar;

        public ICommand TapCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField<ICommand>(value); }
        }

        #endregion
    }
}
