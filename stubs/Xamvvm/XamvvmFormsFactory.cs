// Stands in for Xamvvm.Forms' factory: finds a page model's page by naming convention
// (XxxPageModel -> XxxPage, ImprintPage_deModel -> ImprintPage_de, in the model's assembly),
// keeps one page per model type with the model as its BindingContext, and builds registered
// navigation pages around their root page.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xamvvm
{
    public interface IBasePage<out TPageModel> where TPageModel : class, IBasePageModel
    {
    }

    class BaseNavigationPage<TPageModel> : NavigationPage, IBasePage<TPageModel> where TPageModel : class, IBasePageModel
    {
        public BaseNavigationPage(Page root) : base(root)
        {
        }
    }

    public static class XamvvmCore
    {
        public static XamvvmFormsFactory CurrentFactory { get; private set; }

        public static void SetCurrentFactory(XamvvmFormsFactory factory)
        {
            CurrentFactory = factory;
        }
    }

    public class XamvvmFormsFactory
    {
        readonly Dictionary<Type, Page> pages = new Dictionary<Type, Page>();
        readonly Dictionary<Type, Func<Page>> navigationPages = new Dictionary<Type, Func<Page>>();
        readonly Application app;

        public XamvvmFormsFactory(Application app)
        {
            this.app = app;
        }

        // The navigation pages that models push onto and pop from.
        public INavigation Navigation => app.MainPage.Navigation;

        public void RegisterNavigationPage<TNavPageModel>(Func<IBasePage<IBasePageModel>> initialPage) where TNavPageModel : class, IBasePageModel
        {
            navigationPages[typeof(TNavPageModel)] = () => new BaseNavigationPage<TNavPageModel>((Page)initialPage());
        }

        public IBasePage<TPageModel> GetPageFromCache<TPageModel>() where TPageModel : class, IBasePageModel
        {
            var modelType = typeof(TPageModel);
            if (!pages.TryGetValue(modelType, out var page))
            {
                var model = Activator.CreateInstance(modelType);
                page = navigationPages.TryGetValue(modelType, out var create) ? create() : (Page)Activator.CreateInstance(PageTypeOf(modelType));
                page.BindingContext = model;
                pages[modelType] = page;
            }
            return (IBasePage<TPageModel>)page;
        }

        public IBasePage<TPageModel> GetPageByModel<TPageModel>(TPageModel model) where TPageModel : class, IBasePageModel
        {
            return (IBasePage<TPageModel>)pages.Values.FirstOrDefault(p => p.BindingContext == model);
        }

        static Type PageTypeOf(Type modelType)
        {
            var name = modelType.Name.Substring(0, modelType.Name.Length - "Model".Length);
            var pageType = modelType.Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Page).IsAssignableFrom(t));
            if (pageType == null)
                throw new InvalidOperationException("No page " + name + " for " + modelType.FullName);
            return pageType;
        }
    }
}
