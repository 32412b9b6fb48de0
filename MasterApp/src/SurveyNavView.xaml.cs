/*
 * Code-behind for a XAML view compiled at build time; its constructor builds the markup-defined
 * elements.
 */
using MasterApp.Helpers;
using Xamarin.Forms.Xaml;

namespace MasterApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyNavView
    {
        public SurveyNavView()
        {
            // Must run before any element named in the XAML is accessed.
            InitializeComponent();
        }
    }
}
