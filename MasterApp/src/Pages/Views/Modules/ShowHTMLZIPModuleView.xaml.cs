/*
 * Content view for a module model; the constructor always loads the XAML UI but stores the model
 * only when its first element has a URL.
 */
using Xamarin.Forms;

namespace MasterApp.Pages.Views.Modules
{
    public partial class ShowHTMLZIPModuleView : ContentView
    {
        public ModuleModel model;

        FileHelpers fh;

        bool fileExists;
        string mimetype;

        bool actionSheetOpened;

        public bool uiCreated;

        public ShowHTMLZIPModuleView(ModuleModel m, bool createUI = true)
        {
            InitializeComponent();

            // Otherwise model and fh stay null.
            if (m == null || m.elements == null || m.elements.Count == 0 || m.elements[0].url == null || m.elements[0].url == "")
                return;

            fh = new FileHelpers();

            model = m;

            fileExists = false;
        }
    }
}
