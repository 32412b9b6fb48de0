/*
 * Builds a survey page by turning an array of module models into views chosen by each module's
 * slug and stacking the visible ones in modulesContent. The full constructor copies the survey's
 * demo flag into every module and then builds the views at once, while the text-only constructor
 * builds no modules. Hidden modules and unrecognised slugs leave a null entry in moduleViews, so
 * its indexes stay aligned with modules.
 */
using System;
using Xamarin.Essentials;
using System.IO.Compression;

using FFImageLoading;
using Xamarin.Forms;
using Plugin.Media;
using Xamvvm;
using Plugin.Geolocator;
using MasterApp.Pages.Views.Modules;
using Xamarin.Forms.Xaml;

namespace MasterApp
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyPageView : ContentView
	{
		public ModuleModel[] modules;

		SurveyModel survey;

		public View[] moduleViews;

		public bool uiCreated;

		public SurveyPageView(Array m, SurveyModel s, string title, bool createUI = true)
		{
			InitializeComponent();

			// The cast throws InvalidCastException unless m really is a ModuleModel array.
			modules = (ModuleModel[])m;

			survey = s;

			nosurveyLabel.IsVisible = false;

			// Records whether the module views were built with their UI; the same flag goes to
			// each module view's constructor.
			uiCreated = createUI;

			SetText();

			createModules(createUI);
		}

		public SurveyPageView(string text)
		{
			InitializeComponent();

			SetText();

			nosurveyLabel.IsVisible = false;
		}

		void SetText()
		{
			nosurveyLabel.Text = MasterApp.Resources.AppResource.Content_not_offline;
		}

		public void getResultModel()
		{
		}

		public void createModules(bool createUI)
		{
			string lastSlug = "";

			// Sized to modules, so index i in moduleViews always matches modules[i].
			moduleViews = new View[modules.Length];

			for (int i = 0; i < modules.Length; i++)
			{
				modules[i].isDemoModel = survey.isDemoModel; // pass down demo model flag

				// Only a hidden value of exactly 1 hides a module; any other value is shown.
				if (modules[i].hidden == 1) // ignore hidden models
				{
					moduleViews[i] = null;
				}
				else
				{
					switch (modules[i].slug)
					{
						case "switch": moduleViews[i] = new SwitchModuleView(modules[i], createUI); break;
						case "show_text": moduleViews[i] = new ShowTextVModuleView(modules[i], createUI); break;
						case "text_short": moduleViews[i] = new ShortTextModuleView(modules[i], createUI); break;
						case "text_long": moduleViews[i] = new LongTextModuleView(modules[i], createUI); break;

						// All four file-sending slugs share one viewer type.
						case "send_image":
						case "send_pdf":
						case "send_htmlzip":
						case "send_video":
							moduleViews[i] = new ShowFileModuleView(modules[i], createUI);
							break;
						case "send_html": moduleViews[i] = new Pages.Views.Modules.ShowHTMLLinkModuleView(modules[i], createUI); break;
						case "upload_image": moduleViews[i] = new TakePhotoModuleView(modules[i], createUI); break;
						case "upload_video": moduleViews[i] = new TakeVideoModuleView(modules[i], createUI); break;
						case "upload_audio": moduleViews[i] = new RecordAudioModuleView(modules[i], createUI); break;

						case "single_choice": moduleViews[i] = new SingleChoiceModuleView(modules[i], createUI); break;
						case "multiple_choice": moduleViews[i] = new MultipleChoiceModuleView(modules[i], createUI); break;
					}

					if (moduleViews[i] != null)
					{
						this.modulesContent.Children.Add(moduleViews[i]);
					}

					lastSlug = modules[i].slug;
				}
			}
		}
	}
}
