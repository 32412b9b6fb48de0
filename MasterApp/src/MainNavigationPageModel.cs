/*
 * Empty page model that Xamvvm uses for the root navigation page.
 */
using Xamvvm;

namespace MasterApp
{
    public class MainNavigationPageModel : BasePageModel
    {
        public MainNavigationPageModel()
        {
        }
    }
}
