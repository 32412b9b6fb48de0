/*
 * Shows a module's title and text, takes a long text answer, and stores it in a result file keyed
 * by the module's sid. The constructor hides an empty title or text by setting its height to 0,
 * then fills the input from the stored element whose mid matches the module id. saveText writes
 * the input back into that file and then sends "CheckPagesCompleted".
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace MasterApp
{
	public partial class LongTextModuleView : ContentView
	{

		public ModuleModel model;
		FileHelpers fh;
		public bool uiCreated = false;

		public LongTextModuleView(ModuleModel m, bool createUI = true)
		{
			uiCreated = createUI;


			InitializeComponent();

			fh = new FileHelpers();

			model = m;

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

			//lade user result sätze aus file
			ResultModel res = fh.loadResultFromFile(model.sid);

			ResultElementModel rem = null;

			// With no stored file, the new element has no value, so the input stays empty.
			if (res == null)
			{
				res = new ResultModel();
				rem = new ResultElementModel();
			}
			else
			{
				rem = fh.getResultModelWithMID(model.id, res.result);
			}

			if (rem != null)
			{
				if(rem.value!=null){
					textInput.Text = rem.value;	
				}
				
			}

		}

		public void saveText()
		{

			//setze die Variablen
			string text = textInput.Text;

			//load Results
			ResultModel res = fh.loadResultFromFile(model.sid); //load
			// The whole file is reloaded so elements stored for other module ids are written back
			// unchanged.
			if (res == null)
			{
				res = new ResultModel { sid = model.sid };
			}

			//check if already a result DB
			ResultElementModel rem = fh.getResultModelWithMID(model.id, res.result);

			bool isNew = false;
			if (rem == null)
			{
				isNew = true;
				rem = new ResultElementModel();
			}

			//speicher werte in result DB
			rem.value = text;
			rem.mid = model.id;

			// Only a new element is appended; an existing one was already changed in place inside
			// res.result.
			if (isNew)
			{
				res.result.Add(rem);
			}

			//save results
			fh.saveResultToFile(res, model.sid);

			MessagingCenter.Send<Object, String>(this, "CheckPagesCompleted", "");
		}

		void saveText(object sender, EventArgs e)
		{
			saveText();
		}

		//return true if completed
		public bool isCompleted()
		{
			// Any non-empty text counts, even whitespace only.
			if (textInput.Text != null && textInput.Text.Length > 0)
			{
				return true;
			}

			return false;
		}
	}
}
