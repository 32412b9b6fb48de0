/*
 * Shows a module's title, text and an on/off switch whose state is saved to a file keyed by the
 * model's sid through FileHelpers. On construction it loads that saved result, finds the element
 * whose mid matches model.id, and turns the switch on when its value is "1". Each toggle reloads
 * the file, sets or adds the element for this module, and writes the whole result back, so the
 * file rather than this view holds the state between loads.
 */
using Xamarin.Forms;

namespace MasterApp
{
    public partial class SwitchModuleView : ContentView
    {

        public ModuleModel model;
        FileHelpers fh;
        public bool uiCreated;

        public SwitchModuleView(ModuleModel m, bool createUI = true)
        {
            uiCreated = createUI;
            InitializeComponent();

            fh = new FileHelpers();

            model = m;

            if (model.title == "")
            {
                moduleTitle.HeightRequest = 0;
 
            } else
            {
                moduleTitle.Text = model.title;
            }

            if (model.text == "")
            {
                moduleText.HeightRequest = 0;
            } else
            {
                moduleText.Text = model.text;
            }

            // The handler is attached before the saved state is applied, so setting IsToggled to
            // true below fires switcher_Toggled, which writes the same value back to the file.
            switchToggle.Toggled += switcher_Toggled;


            ResultModel rm = fh.loadResultFromFile(model.sid);

            ResultElementModel resultElement = null;


            if (rm == null)
            {
                rm = new ResultModel();
                resultElement = new ResultElementModel();

            } else
            {
                resultElement = fh.getResultModelWithMID(model.id, rm.result);

            }

            if (resultElement != null && resultElement.value != null)
            {
                if (resultElement.value == "1")
                {
                    switchToggle.IsToggled = true;
                }
                else
                {
                    switchToggle.IsToggled = false;
                }

            }

        }


        void switcher_Toggled(object sender, ToggledEventArgs e)
        {
            ResultModel rm = fh.loadResultFromFile(model.sid);
            if (rm == null)
            {
                rm = new ResultModel { sid = model.sid };
            }
            ResultElementModel resultElement = fh.getResultModelWithMID(model.id, rm.result);

            bool isNew = false;

            if (resultElement == null)
            {
                isNew = true;
                resultElement = new ResultElementModel();

            }

            // Values are stored as the strings "1" and "0", matching the "1" check made when the
            // view is built.
            resultElement.value = "0";
            if (e.Value)
            {
                resultElement.value = "1";
            }

            resultElement.mid = model.id;

            if (isNew)
            {
                rm.result.Add(resultElement);
            }

            fh.saveResultToFile(rm, model.sid);
        }


    }
}
