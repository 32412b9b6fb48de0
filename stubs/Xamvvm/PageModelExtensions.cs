// Stands in for Xamvvm's page and page model extension methods: page lookup, and navigation on
// the app's NavigationPage.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamvvm
{
    public static class PageModelExtensions
    {
        public static IBasePage<TPageModel> GetPageFromCache<TPageModel>(this IBasePageModel currentPageModel) where TPageModel : class, IBasePageModel
        {
            return XamvvmCore.CurrentFactory.GetPageFromCache<TPageModel>();
        }

        public static IBasePage<TPageModel> GetPageFromCache<TPageModel>(this Application app) where TPageModel : class, IBasePageModel
        {
            return XamvvmCore.CurrentFactory.GetPageFromCache<TPageModel>();
        }

        // The page that shows this model: as the page interface where the caller holds a
        // BasePageModel, as the ContentPage it is where the caller names its own model type.
        public static IBasePage<BasePageModel> GetCurrentPage(this BasePageModel currentPageModel)
        {
            return XamvvmCore.CurrentFactory.GetPageByModel(currentPageModel);
        }

        public static ContentPage GetCurrentPage<TPageModel>(this TPageModel currentPageModel) where TPageModel : class, IBasePageModel
        {
            return (ContentPage)XamvvmCore.CurrentFactory.GetPageByModel(currentPageModel);
        }

        public static TPageModel GetPageModel<TPageModel>(this IBasePage<TPageModel> page) where TPageModel : class, IBasePageModel
        {
            return (TPageModel)((Page)page).BindingContext;
        }

        public static async Task PushPageAsync<TPageModel>(this IBasePageModel currentPageModel, IBasePage<TPageModel> pageToPush, Action<TPageModel> executeOnPageModel = null, bool animated = true) where TPageModel : class, IBasePageModel
        {
            executeOnPageModel?.Invoke(pageToPush.GetPageModel());
            await XamvvmCore.CurrentFactory.Navigation.PushAsync((Page)pageToPush, animated);
        }

        public static async Task PopPageAsync(this IBasePageModel currentPageModel, bool animated = true)
        {
            await XamvvmCore.CurrentFactory.Navigation.PopAsync(animated);
        }

        public static async Task PopPagesToRootAsync(this IBasePageModel currentPageModel, bool animated = true)
        {
            await XamvvmCore.CurrentFactory.Navigation.PopToRootAsync(animated);
        }
    }
}
