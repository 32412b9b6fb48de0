/*
 * Page model that binds TapCommand to the tap handler of the navigation control held in the local
 * settings; Init then sets the page's title label and lays out its navigation bar to the main
 * page's width.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;
namespace MasterApp.Pages
{
	public class ImprintPage_esModel: BasePageModel
	{
        NavigationControl nc;

        public ImprintPage_esModel()
        {
            nc = SettingsLocal.Default.NavigationControl;
            TapCommand = new BaseCommand(nc.TapCommandExecute);
        }

        /// <summary>
        /// Needs the page returned by GetCurrentPage to contain a Label named title and a
        /// NavigationBarView named navBar.
        /// </summary>
        public void Init(string title) {
            page = (ContentPage)this.GetCurrentPage();
            Label caption = page.FindByName<Label>("title");
            navBar = page.FindByName<NavigationBarView>("navBar");

            caption.Text = title;
            navBar.setLayout(Application.Current.MainPage.Width);
        }

        #pragma warning disable 0067
        public ICommand TapCommand { get { return GetField<ICommand>(); }   set { SetField (value); } }

        ContentPage page;
        NavigationBarView navBar;

    }
}
