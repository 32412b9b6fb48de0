/*
 * Page model for an imprint page that sends taps to the shared navigation control and, when
 * initialised, sets the page title and sizes the navigation bar to the main page's width.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp.Pages
{

	public class ImprintPage_deModel : BasePageModel
	{
        NavigationControl nc;
        ContentPage page;
        NavigationBarView navBar;

        public ImprintPage_deModel()
        {
            nc = SettingsLocal.Default.NavigationControl;
            // Taps run the shared NavigationControl's handler taken from local settings.
            TapCommand = new BaseCommand(nc.TapCommandExecute);
        }

        /// <summary>
        /// Call only once the page exists: the current page is cast to ContentPage and must contain
        /// elements named "title" and "navBar".
        /// </summary>
        public void Init(string title)
        {
            page = (ContentPage)this.GetCurrentPage();
            var caption = page.FindByName<Label>("title");
            navBar = page.FindByName<NavigationBarView>("navBar");

            caption.Text = title;
            navBar.setLayout((Application.Current.MainPage.Width));
        }

        public ICommand TapCommand
        {
            get
            {
                return GetField<ICommand>();
            }
            set
            {
                SetField(value);
            }
        }
    }
}
