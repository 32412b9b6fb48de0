/*
 * Displays a module's title and text in a content view, collapsing a label to zero height instead
 * of filling it when its value is empty.
 */
using Xamarin.Forms;

namespace MasterApp
{
    public partial class ShowTextVModuleView : ContentView
    {

        public ModuleModel model;
        public bool uiCreated;

        public ShowTextVModuleView(ModuleModel m, bool createUI = true)
        {
            uiCreated = createUI;
            InitializeComponent();

            model = m;

            // The title is also hidden when showTitle is 0, so a non-empty title can still be
            // suppressed.
            if (model.title == "" || model.showTitle == 0)
            {
                moduleTitle.HeightRequest = 0;
            }
            else
            {
                moduleTitle.Text = model.title;
            }

            if (model.text == "")
            {
                moduleText.HeightRequest = 0;
            }
            else
            {
                moduleText.Text = model.text;
            }


        }

    }
}
