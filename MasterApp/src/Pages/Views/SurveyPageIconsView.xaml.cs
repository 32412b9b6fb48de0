/*
 * Builds one icon element per survey page and highlights the icon of the current page. The
 * constructor stores the pages and survey id and hides the no-content label. createPageIconsAsync
 * must run before setBorder, because it is what fills pageIconViews. A page whose icon element
 * cannot be built gets a placeholder DummyPageIconViewElement instead.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterApp.@static.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MasterApp.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPageIconsView : ContentView
    {
        PageModel[] pages;
        List<ContentView> pageIconViews;

        int survey_id;

        /// <summary>
        /// pages must really be a PageModel[]; any other array type makes the cast throw.
        /// </summary>
        public SurveyPageIconsView(Array pages, int sid)
		{
			InitializeComponent();

            survey_id = sid;
            this.pages = (PageModel[]) pages;

            nosurveyLabel.IsVisible = false;

            SetText();
        }

        void SetText()
        {
            nosurveyLabel.Text = MasterApp.Resources.AppResource.Content_not_offline;
        }

        public async Task createPageIconsAsync()
        {
            pageIconsContent.Children.Clear();

            if (pageIconViews != null) pageIconViews.Clear();
            else pageIconViews = new List<ContentView>();

            // Only the first page's element is created with isFirst set to true.
            bool isFirst = true;
            foreach (PageModel pm in pages)
            {
                try { 
                    PageIconViewElement el = new PageIconViewElement(pm, isFirst, survey_id);
                    await el.setIcon();
                    pageIconsContent.Children.Add(el);
                    pageIconViews.Add(el);
                }
                catch(Exception e) { 
                    DummyPageIconViewElement d = new DummyPageIconViewElement(pm, isFirst, survey_id);
                    pageIconsContent.Children.Add(d);
                    pageIconViews.Add(d);
                }
                isFirst = false;
            }
        }

        public void setBorder(int page){
            foreach (ContentView cv in pageIconViews)
            {
                try { 
                    PageIconViewElement el = (PageIconViewElement)cv;
                    el.showImageBorder(false);
                    if (el.pageID == page)
                    {
                        el.showImageBorder(true);
                    }
                }
                catch(Exception e){
                    DummyPageIconViewElement dummy = (DummyPageIconViewElement)cv;
                    dummy.showImageBorder(false);
                    if (dummy.pageID == page)
                    {
                        dummy.showImageBorder(true);
                    }
                }
            }
        }
    }
}
