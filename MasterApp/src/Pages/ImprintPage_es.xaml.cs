using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace MasterApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprintPage_es : ContentPage, IBasePage<ImprintPage_esModel>
    {
        public ImprintPage_es()
        {
            InitializeComponent();
            // The page draws its own title strip and navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
