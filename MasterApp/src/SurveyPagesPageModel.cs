/*
 * Backs a survey page's bindings: Init takes the current page and sets PageTitle, and both
 * bindable properties store their values through the base class's GetField and SetField.
 */
using Xamarin.Essentials;
using Xamvvm;
using System.Windows.Input;
using Xamarin.Forms;
using Newtonsoft.Json;
using ZXing;
using ZXing.QrCode;
using SkiaSharp;

namespace MasterApp
{
    public class SurveyPagesPageModel : BasePageModel
    {
        #region private fields
        NavigationControl nc;
        /// <summary>
        /// Assigned in Init from the current page; null before Init runs.
        /// </summary>
        ContentPage page;
        FileHelpers fh;
        #endregion

        public SurveyPagesPageModel()
        {
        }
        public void Init(string title, SurveyModel sm )
        {
            // Throws if the current page is not a ContentPage.
            page = (ContentPage)this.GetCurrentPage();
            PageTitle = title;
        }
        public ICommand TapCommand { get => GetField<ICommand>(); set => SetField<ICommand>(value); }
        public string PageTitle { get => GetField<string>(); set => SetField<string>(value); }
        
    }
}
