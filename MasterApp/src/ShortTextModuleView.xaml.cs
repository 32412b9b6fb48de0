/*
 * Shows one short-text module's title and text, collapsing each to zero height when it is empty,
 * and pre-fills the input with any saved answer. Answers are stored per sid as a ResultModel whose
 * result list holds elements keyed by module id. saveText reloads that model, updates or appends
 * this module's element, writes it back, then sends "CheckPagesCompleted" so listeners can recheck
 * completion.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLStorage;

namespace MasterApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortTextModuleView : ContentView
    {
        public ModuleModel model;
        FileHelpers fh;
        public bool uiCreated = false;

        public ShortTextModuleView(ModuleModel m, bool createUI = true)
        {
            uiCreated = createUI;
            InitializeComponent();

            fh = new FileHelpers();

            model = m;

            // The title is hidden when it is empty or showTitle is 0.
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

            ResultModel rm = fh.loadResultFromFile(model.sid);
            ResultElementModel rem = null;

            // With no saved file, these new objects stay local and nothing is written until
            // saveText runs.
            if (rm == null)
            {
                rm = new ResultModel();
                rem = new ResultElementModel();
            }
            else
            {
                rem = fh.getResultModelWithMID(model.id, rm.result);
            }

            if (rem != null && rem.value != null)
            {
                textInput.Text = rem.value;
            }
        }

        public void saveText()
        {
            string newResult = textInput.Text;

            // Reloading rather than reusing a cached model keeps entries saved by other modules
            // under the same sid since construction.
            ResultModel rm = fh.loadResultFromFile(model.sid);
            if (rm == null)
            {
                rm = new ResultModel { sid = model.sid };
            }

            ResultElementModel rem = fh.getResultModelWithMID(model.id, rm.result);

            bool isNew = false;

            // An existing element for this module id is overwritten rather than duplicated.
            if (rem == null)
            {
                isNew = true;
                rem = new ResultElementModel();
            }

            rem.value = newResult;
            rem.mid = model.id;

            if (isNew)
            {
                rm.result.Add(rem);
            }

            fh.saveResultToFile(rm, model.sid);

            MessagingCenter.Send<object, string>(this, "CheckPagesCompleted", "");
        }

        /// <summary>
        /// Event-handler signature that delegates to the public saveText.
        /// </summary>
        void saveText(object sender, EventArgs e)
        {
            saveText();
        }

        public bool isCompleted()
        { 
            // Any non-empty text counts as complete, so a single space returns true.
            if (textInput.Text != null && textInput.Text.Length > 0)
                return true;
            return false;
        }
    }
}
