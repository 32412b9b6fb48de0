/*
 * Loads a list of surveys and lets the user narrow it with four chained category pickers, from
 * main down to sub 2. Init finds the pickers on the current page and wires their handlers. Unless
 * the page is returning from a survey, it then calls ReloadData. ReloadData fetches surveys from
 * the REST service when online and saves them to file, or reads that file when offline; it then
 * builds each category level, fills the picker collections and rebuilds Items. A picker change
 * goes through categorySelected, which stores the choice in SettingsLocal.Default, narrows the
 * next level and re-filters Items. On the first load it also marks surveys that are no longer
 * listed and, after a set number of days, deletes all their local files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;
using PCLStorage;
using Xamarin.Essentials;
using Plugin.Settings;
using Plugin.Geolocator;
using Plugin.Media;

namespace MasterApp
{
	public class SurveysPageModel : BasePageModel
	{
		/// <summary>
		/// Shared navigation control taken from SettingsLocal. TapCommand, item taps and openHelp
		/// all open pages through it.
		/// </summary>
		NavigationControl nc;

		/// <summary>
		/// Set by Init. Alerts, action sheets and picker lookups all use it, so Init must run
		/// before ReloadData or any alert.
		/// </summary>
		ContentPage page;

		FileHelpers fh;

		/// <summary>
		/// Holds the full loaded list after ReloadData, then is overwritten by reloadSurveyList
		/// with the filtered subset that backs Items.
		/// </summary>
		List<SurveyModel> surveys;

		ListView surveyListView;

		/// <summary>
		/// One row of the survey list. Model keeps the survey so that a tap can open it.
		/// </summary>
		public class SimpleItem : BaseModel
		{
			string title, text, icon;
			SurveyModel model;
			public string Title { get{ return title; } set { SetField (ref title, value); } }
			public string Text { get{ return text; } set { SetField (ref text, value); } }
			public string Icon { get{ return icon; } set { SetField (ref icon, value); } }
			public SurveyModel Model { get{ return model; } set { SetField (ref model, value); } }
		}

		/// <summary>
		/// Item sources for the four pickers. Tools.updatePickerCollectionItemsWithStringList
		/// refreshes each one from its matching plain list below.
		/// </summary>
		public ObservableCollection<string> FilteredSubCategories { get { return GetField<ObservableCollection<string>>(); } set { SetField(value); } }
		public ObservableCollection<string> FilteredMainCategories { get { return GetField<ObservableCollection<string>>(); } set { SetField(value); } }
		public ObservableCollection<string> FilteredSubCategories1 { get { return GetField<ObservableCollection<string>>(); } set { SetField(value); } }
		public ObservableCollection<string> FilteredSubCategories2 { get { return GetField<ObservableCollection<string>>(); } set { SetField(value); } }

  		public ObservableCollection<SimpleItem> Items { get{ return GetField<ObservableCollection<SimpleItem>>(); } set { SetField (value); } }

		public ICommand ItemTappedCommand { get { return GetField<ICommand>(); } set { SetField (value); } }

		/// <summary>
		/// ItemTappedCommand reads this property rather than its own parameter, so the view must
		/// bind the tapped item here before the command runs.
		/// </summary>
		public object LastTappedItem { get { return GetField<object>(); } set { SetField (value); } }

		public ICommand NavCommand { get { return GetField<ICommand>(); } set { SetField (value); } }
		public ICommand TapCommand { get { return GetField<ICommand>(); } set { SetField (value); } }

		public string PageTitle { get { return GetField<string>(); } set { SetField (value); } }

		/// <summary>
		/// Unfiltered surveys from the last load. Every reloadSurveyList and sub-level narrowing
		/// starts from this list.
		/// </summary>
		List<SurveyModel> availableSurveys = new List<SurveyModel>();

		/// <summary>
		/// While true, the setSubCategories methods restore the saved selection instead of
		/// resetting to index 0. Init sets it back to true, and a processed main-category change
		/// clears it.
		/// </summary>
		bool firstRun = true;

		/// <summary>
		/// Limits checkDeletedSurveys to one run per instance of this page model.
		/// </summary>
		bool checkedDeleted = false;

		/// <summary>
		/// Last survey titled "Hilfe" seen by reloadSurveyList. It stays null until such a survey
		/// is listed, and openHelp does nothing while it is null.
		/// </summary>
		SurveyModel helpSurvey;

  		public SurveysPageModel()
		{
			nc = SettingsLocal.Default.NavigationControl;

			fh = new FileHelpers ();

			TapCommand = new BaseCommand (nc.TapCommandExecute);
			NavCommand = new BaseCommand (NavCommandExecute);

			Items = new ObservableCollection<SimpleItem>();

			// The picker collections start as copies of the still empty lists; ReloadData fills
			// them later.
			FilteredMainCategories = new ObservableCollection<string> (filteredMainCategories);
			FilteredSubCategories = new ObservableCollection<string> (filteredSubCategories);
			FilteredSubCategories1 = new ObservableCollection<string> (filteredSubCategories1);
			FilteredSubCategories2 = new ObservableCollection<string> (filteredSubCategories2);

			// All four saved selections start at the localized All, so reloadSurveyList applies no
			// category filter until a picker changes.
			SettingsLocal.Default.actualMainCategory = Resources.AppResource.All;
			SettingsLocal.Default.actualSubCategory = Resources.AppResource.All;
			SettingsLocal.Default.actualSubCategory1 = Resources.AppResource.All;
			SettingsLocal.Default.actualSubCategory2 = Resources.AppResource.All;

			// Items without a Model are ignored. The survey travels to the opened page inside
			// MessagingModel.extraObjects.
			ItemTappedCommand = new BaseCommand ((obj) => {
				if(LastTappedItem is SimpleItem SItem)
				{
					if(SItem.Model != null)
					{				
						var msgModel = new MessagingModel();
						msgModel.extraObjects = new object[] { SItem.Model };

						nc.TapCommandExecute("surveyPages", "", SItem.Model.title, msgModel);
					}
				}
			});

			// Only the "help" argument is handled; any other value sent to "OpenPage" is ignored
			// here.
			MessagingCenter.Subscribe<object,String>(this, "OpenPage", (sender, arg) => {
				if (arg == "help")
				{
					openHelp();
				}
			});

			// The argument is read as title, message and cancel text, so it must hold at least
			// three strings. The alert is shown after a 100 ms delay on the page set by Init.
			MessagingCenter.Subscribe<Object,String[]>(this, "DisplayAlertSurveys", async (sender, arg) => {
				await Task.Delay(100);
				await page.DisplayAlert(arg[0],arg[1],arg[2]);
			});
		}

		/// <summary>
		/// Each picker handler casts its sender to Picker and forwards it with its level to
		/// categorySelected.
		/// </summary>
		private void mainCategory_Picker_Selected(object sender, EventArgs e)
		{
			categorySelected ((Picker)sender, ConstantsCommon.CategoryType.CATEGORY_MAIN);
		}

		private void subCategory_Picker_Selected(object sender, EventArgs e)
		{
			categorySelected ((Picker)sender, ConstantsCommon.CategoryType.CATEGORY_SUB);
		}

		private void subCategory1_Picker_Selected(object sender, EventArgs e)
		{
			categorySelected ((Picker)sender, ConstantsCommon.CategoryType.CATEGORY_SUB_1);
		}

		private void subCategory2_Picker_Selected(object sender, EventArgs e)
		{
			categorySelected ((Picker)sender, ConstantsCommon.CategoryType.CATEGORY_SUB_2);
		}

		/// <summary>
		/// Resolved by name in Init, which must run before any method below touches them.
		/// </summary>
		Picker mainCategory_Picker;
		Picker subCategory_Picker;
		Picker subCategory1_Picker;
		Picker subCategory2_Picker;

		FlexLayout Categories;

		CategoryModel categories;

		/// <summary>
		/// Category tables read from the categories file, one per level. ReloadData also publishes
		/// them in ConstantsCommon.allCategoryLanguages at indexes 0 to 3, from main to sub 2.
		/// </summary>
		string[][] allMainCategories;
		string[][] allSubCategories;
		string[][] allSubCategories1;
		string[][] allSubCategories2;

		/// <summary>
		/// A negative index means no selection, as while a picker's items are being replaced, and
		/// is ignored. For each level the method stores the chosen value, rebuilds the next level's
		/// options, then re-filters the list. Rebuilding sets the next picker's selection, which
		/// can fire that picker's handler in turn. For example, choosing main "A" stores "A",
		/// narrows the sub picker to subs used under "A" and reloads the list.
		/// </summary>
		void categorySelected(Picker picker, ConstantsCommon.CategoryType type)
		{
			int selectedIndex = picker.SelectedIndex;

			if ((selectedIndex < 0) == true) {

				return;
			}

			if (type == ConstantsCommon.CategoryType.CATEGORY_MAIN)
			{
				// Besides a changed value, the main level also proceeds whenever firstRun is still
				// true.
				if((SettingsLocal.Default.actualMainCategory != filteredMainCategories[selectedIndex]) ||
					((firstRun == true) && (SettingsLocal.Default.actualMainCategory != Resources.AppResource.All || SettingsLocal.Default.actualMainCategory != "Titel")))
				{
					SettingsLocal.Default.actualMainCategory = filteredMainCategories [selectedIndex];
					setSubCategories (filteredMainCategories [selectedIndex]);

					reloadSurveyList ();

					firstRun = false;

					if (!ConstantsCommon.alwaysShowAllFiters) {
						subCategory_Picker.IsEnabled = false;
						subCategory1_Picker.IsEnabled = false;
						subCategory_Picker.IsEnabled = true;
					}

					// When All or the "Titel" heading is chosen there is nothing to narrow, so the
					// sub picker stays disabled unless all filters are always shown.
					if (SettingsLocal.Default.actualMainCategory == Resources.AppResource.All || SettingsLocal.Default.actualMainCategory == "Titel") {

						if (!ConstantsCommon.alwaysShowAllFiters) {
							subCategory_Picker.IsEnabled = false;
						}
					}
				}
			}
			// Same pattern one level down: store the value, rebuild sub 1, re-filter, then enable
			// sub 1 and disable sub 2 unless all filters are always shown.
			if (type == ConstantsCommon.CategoryType.CATEGORY_SUB)
			{
				if(SettingsLocal.Default.actualSubCategory != filteredSubCategories[selectedIndex])
				{
					SettingsLocal.Default.actualSubCategory = filteredSubCategories [selectedIndex];
					setSubCategories1 (filteredSubCategories [selectedIndex]);

					reloadSurveyList ();

					if (!ConstantsCommon.alwaysShowAllFiters) {
						subCategory1_Picker.IsEnabled = true;
						subCategory2_Picker.IsEnabled = false;
					}

					if (SettingsLocal.Default.actualSubCategory == Resources.AppResource.All && !ConstantsCommon.alwaysShowAllFiters) {
						subCategory1_Picker.IsEnabled = false;
					}
				}
			}
			if (type == ConstantsCommon.CategoryType.CATEGORY_SUB_1)
			{
				if(SettingsLocal.Default.actualSubCategory1 != filteredSubCategories1[selectedIndex])
				{
					SettingsLocal.Default.actualSubCategory1 = filteredSubCategories1 [selectedIndex];
					setSubCategories2 (filteredSubCategories1 [selectedIndex]);

					reloadSurveyList ();

					if (!ConstantsCommon.alwaysShowAllFiters) {
						subCategory2_Picker.IsEnabled = true;
					}

					if (SettingsLocal.Default.actualSubCategory1 == Resources.AppResource.All || SettingsLocal.Default.actualSubCategory1 == "Titel") {

						if (!ConstantsCommon.alwaysShowAllFiters) {
							subCategory2_Picker.IsEnabled = false;
						}
					}
				}
			}
			// The last level has no child picker, so a change only re-filters the list.
			if (type == ConstantsCommon.CategoryType.CATEGORY_SUB_2)
			{
				if(SettingsLocal.Default.actualSubCategory2 != filteredSubCategories2[selectedIndex])
				{
					SettingsLocal.Default.actualSubCategory2 = filteredSubCategories2 [selectedIndex];
					reloadSurveyList ();
				}
			}
		}

		/// <summary>
		/// Categories at each level that occur in the loaded surveys, as computed by ReloadData.
		/// </summary>
		List<string> availableMainCategories = new List<string>();
		List<string> availableSubCategories = new List<string>();
		List<string> availableSubCategories1 = new List<string>();
		List<string> availableSubCategories2 = new List<string>();

		/// <summary>
		/// What each picker shows: the available categories, narrowed by the parent selection, with
		/// All inserted.
		/// </summary>
		List<string> filteredMainCategories = new List<string>();
		List<string> filteredSubCategories = new List<string>();
		List<string> filteredSubCategories1 = new List<string>();
		List<string> filteredSubCategories2 = new List<string>();

		/// <summary>
		/// Rebuilds the sub picker from the available subs. Unless the main choice is All or
		/// "Titel", only subs used by surveys in that main category are kept. All goes at index 1
		/// when headings are on and the list is not empty, so the heading stays first; otherwise
		/// All goes at index 0. Example: ["Titel","A","B"] becomes ["Titel","All","A","B"], and an
		/// empty list becomes ["All"].
		/// </summary>
		public void setSubCategories(string maincategory)
		{
			filteredSubCategories.Clear ();

			Tools.copyListToList (availableSubCategories, filteredSubCategories);

			if (maincategory != Resources.AppResource.All && maincategory != "Titel") {
				filteredSubCategories = Tools.filterSubCategoriesByMainCategory (filteredSubCategories, availableSurveys, maincategory, 2, 1);
			}

			if (ConstantsCommon.showCategoryHeadings == true && filteredSubCategories.Count > 0) {
				filteredSubCategories.Insert (1, Resources.AppResource.All);
			} else {
				filteredSubCategories.Insert (0, Resources.AppResource.All);
			}

			Tools.updatePickerCollectionItemsWithStringList (FilteredSubCategories, filteredSubCategories, 1);

			// On the first run the saved sub category is restored through its translated item.
			// Otherwise index 0, the heading or All, is selected. Either assignment can fire
			// subCategory_Picker_Selected.
			if ((SettingsLocal.Default.actualSubCategory != null) == true && firstRun == true) {
				subCategory_Picker.SelectedItem = Tools.getTranslatedCatItem (SettingsLocal.Default.actualSubCategory, 1);
			}
			else {
				subCategory_Picker.SelectedIndex = 0;
			}

		}

		/// <summary>
		/// Same as setSubCategories one level down. Surveys are first narrowed to the saved main
		/// category, so only sub 1 entries used under both the main and the chosen sub remain.
		/// </summary>
		public void setSubCategories1(string subcategory)
		{
			filteredSubCategories1.Clear ();

			Tools.copyListToList (availableSubCategories1, filteredSubCategories1);

			if (subcategory != Resources.AppResource.All && subcategory != "Titel") {

				List<SurveyModel> surveysTemp = Tools.filterSurveysByCategory (availableSurveys, SettingsLocal.Default.actualMainCategory, 1);

				filteredSubCategories1 = Tools.filterSubCategoriesByMainCategory (filteredSubCategories1, surveysTemp, subcategory, 3, 2);
			}

			if (ConstantsCommon.showCategoryHeadings == true && filteredSubCategories1.Count > 0) {
				filteredSubCategories1.Insert (1, Resources.AppResource.All);
			}
			else {
				filteredSubCategories1.Insert (0, Resources.AppResource.All);
			}

			Tools.updatePickerCollectionItemsWithStringList (FilteredSubCategories1, filteredSubCategories1, 2);

			if ((SettingsLocal.Default.actualSubCategory1 != null) == true && firstRun == true) {
				subCategory1_Picker.SelectedItem = Tools.getTranslatedCatItem (SettingsLocal.Default.actualSubCategory1, 2);
			}
			else {
				subCategory1_Picker.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Narrows surveys by the saved main and sub categories in turn, then keeps only sub 2
		/// entries used by those surveys under the chosen sub 1.
		/// </summary>
		public void setSubCategories2(string subcategory)
		{
			filteredSubCategories2.Clear ();

			Tools.copyListToList (availableSubCategories2, filteredSubCategories2);

			if (subcategory != Resources.AppResource.All && subcategory != "Titel") { 
				
				List<SurveyModel> surveysTemp = Tools.filterSurveysByCategory (
					Tools.filterSurveysByCategory (availableSurveys, SettingsLocal.Default.actualMainCategory, 1),
					SettingsLocal.Default.actualSubCategory, 2);

				filteredSubCategories2 = Tools.filterSubCategoriesByMainCategory (filteredSubCategories2, surveysTemp, subcategory, 4, 3);
			}

			if (ConstantsCommon.showCategoryHeadings == true && filteredSubCategories2.Count > 0) {
				filteredSubCategories2.Insert (1, Resources.AppResource.All);
			}
			else {
				filteredSubCategories2.Insert (0, Resources.AppResource.All);
			}

			Tools.updatePickerCollectionItemsWithStringList (FilteredSubCategories2, filteredSubCategories2, 3);

			if ((SettingsLocal.Default.actualSubCategory2 != null) == true && firstRun == true) {
				subCategory2_Picker.SelectedItem = Tools.getTranslatedCatItem (SettingsLocal.Default.actualSubCategory2,3);
			}
			else {
				subCategory2_Picker.SelectedIndex = 0;
			}
		}

		bool handlerSet = false;

		/// <summary>
		/// Must be called once the page is current, because it finds the pickers and the Categories
		/// layout by name on it. Removing each handler before adding it leaves exactly one
		/// subscription, even when Init runs again. When returning from a survey, the current list
		/// and selections are kept, and the flag is cleared so the next Init reloads.
		/// </summary>
		public void Init(string title)
		{
			page = this.GetCurrentPage () as ContentPage;

			firstRun = true;

			mainCategory_Picker = page.FindByName<Picker> ("category_main");
			subCategory_Picker = page.FindByName<Picker> ("category_sub");
			subCategory1_Picker = page.FindByName<Picker> ("category_sub_1");
			subCategory2_Picker = page.FindByName<Picker> ("category_sub_2");


			mainCategory_Picker.SelectedIndexChanged -= mainCategory_Picker_Selected;
			mainCategory_Picker.SelectedIndexChanged += mainCategory_Picker_Selected;

			subCategory_Picker.SelectedIndexChanged -= subCategory_Picker_Selected;
			subCategory_Picker.SelectedIndexChanged += subCategory_Picker_Selected;

			subCategory1_Picker.SelectedIndexChanged -= subCategory1_Picker_Selected;
			subCategory1_Picker.SelectedIndexChanged += subCategory1_Picker_Selected;

			subCategory2_Picker.SelectedIndexChanged -= subCategory2_Picker_Selected;
			subCategory2_Picker.SelectedIndexChanged += subCategory2_Picker_Selected;


			Categories = page.FindByName<FlexLayout> ("Categories");

			Categories.IsVisible = Constants.showCategories;

			PageTitle = title;

			if (!handlerSet) {
				handlerSet = true;
			}

			if ((ConstantsCommon.returnFromSurvey == false) == true) {
				ReloadData ();
			}
			ConstantsCommon.returnFromSurvey = false;
		}

		/// <summary>
		/// Declared async void, so callers cannot await it or catch its exceptions. When online and
		/// not in global offline mode, the fetched list is saved to file unless the load reported
		/// tokenDoesntMatch or returned null. Otherwise the cached file is read.
		/// </summary>
		public async void ReloadData()
		{
			if (Network.hasConnectivity () && SettingsLocal.Default.globalOfflineMode == false) {

				surveys = await new RestService ().getSurveysByMail (0);

				if (SettingsLocal.Default.loadSurveyError != (int)AppProperties.Api_errors.tokenDoesntMatch)
				{
					if(surveys != null)
					{
						fh.saveSurveysToFile (surveys, 0);
					}
				}
			}
			else {
				surveys = fh.loadSurveysFromFile (0);
			}

			if (surveys != null) {
	
				// Categories are loaded only when surveys exist. Each level is cut down to the
				// categories the loaded surveys actually use.
				categories = fh.loadSurveyCategoriesFromFile ();
				allMainCategories = Tools.convert2DStringListToArray (categories.main);
				allSubCategories = Tools.convert2DStringListToArray (categories.sub);
				allSubCategories1 = Tools.convert2DStringListToArray (categories.sub_1);
				allSubCategories2 = Tools.convert2DStringListToArray (categories.sub_2);

				ConstantsCommon.allCategoryLanguages = new string[4][][];
		
				ConstantsCommon.allCategoryLanguages [0] = allMainCategories;
				ConstantsCommon.allCategoryLanguages [1] = allSubCategories;
				ConstantsCommon.allCategoryLanguages [2] = allSubCategories1;
				ConstantsCommon.allCategoryLanguages [3] = allSubCategories2;


				availableMainCategories.Clear ();
				availableSubCategories.Clear ();
				availableSubCategories1.Clear ();
				availableSubCategories2.Clear ();

				availableMainCategories = Tools.filterCategories (surveys, allMainCategories, 0);
				availableSubCategories = Tools.filterCategories (surveys, allSubCategories,1);
				availableSubCategories1 = Tools.filterCategories (surveys, allSubCategories1,2);
				availableSubCategories2 = Tools.filterCategories (surveys, allSubCategories2,3);


				// Main Category
				filteredMainCategories.Clear ();
				filteredMainCategories = new List<string> (availableMainCategories);

				// Heading mode is on when the first main entry is "Titel". In that mode each
				// level's first entry becomes its saved selection and All is inserted after it.
				// Example: main ["Titel","A"] saves "Titel" and shows ["Titel","All","A"];
				// reloadSurveyList treats "Titel" like All.
				if (filteredMainCategories.Count > 0 && filteredMainCategories[0] == "Titel") {
					ConstantsCommon.showCategoryHeadings = true;
				} else {
					ConstantsCommon.showCategoryHeadings = false;
				}

				if (ConstantsCommon.showCategoryHeadings == true && filteredMainCategories.Count > 0)
				{
					SettingsLocal.Default.actualMainCategory = filteredMainCategories[0];  // TitleHeading
					filteredMainCategories.Insert(1, Resources.AppResource.All);
				}
				else {
					filteredMainCategories.Insert(0, Resources.AppResource.All);
				}
				Tools.updatePickerCollectionItemsWithStringList (FilteredMainCategories, filteredMainCategories, 0);

				// Sub Category
				filteredSubCategories.Clear ();
				filteredSubCategories = new List<string> (availableSubCategories);

				if (ConstantsCommon.showCategoryHeadings == true && filteredSubCategories.Count > 0)
				{
					SettingsLocal.Default.actualSubCategory = filteredSubCategories[0];  // TitelHeading
					filteredSubCategories.Insert(1, Resources.AppResource.All);
				}
				else {
					filteredSubCategories.Insert(0, Resources.AppResource.All);
				}
				Tools.updatePickerCollectionItemsWithStringList (FilteredSubCategories, filteredSubCategories,1);

				// Sub Category 1
				filteredSubCategories1.Clear ();
				filteredSubCategories1 = new List<string> (availableSubCategories1);

				if (ConstantsCommon.showCategoryHeadings == true && filteredSubCategories1.Count > 0)
				{
					SettingsLocal.Default.actualSubCategory1 = filteredSubCategories1[0];  // TitleHeading
					filteredSubCategories1.Insert(1, Resources.AppResource.All);
				}
				else {
					filteredSubCategories1.Insert(0, Resources.AppResource.All);
				}
				Tools.updatePickerCollectionItemsWithStringList (FilteredSubCategories1, filteredSubCategories1,2);

				// Sub Category 2
				filteredSubCategories2.Clear ();
				filteredSubCategories2 = new List<string> (availableSubCategories2);

				if (ConstantsCommon.showCategoryHeadings == true && filteredSubCategories2.Count > 0)
				{
					SettingsLocal.Default.actualSubCategory2 = filteredSubCategories2[0];  // TitelHeading
					filteredSubCategories2.Insert(1, Resources.AppResource.All);
				} else {
					filteredSubCategories2.Insert(0, Resources.AppResource.All);
				}
				Tools.updatePickerCollectionItemsWithStringList (FilteredSubCategories2, filteredSubCategories2,3);

				// The sub pickers start disabled unless all filters are always shown;
				// categorySelected enables them level by level.
				if (ConstantsCommon.alwaysShowAllFiters == false) {
					subCategory_Picker.IsEnabled = false;
					subCategory1_Picker.IsEnabled = false;
					subCategory2_Picker.IsEnabled = false;
				}

				// The check starts without being awaited, so it runs alongside the rest of this
				// method.
				if (checkedDeleted == false) {
					checkedDeleted = true;
					checkDeletedSurveys (surveys);
				}

				// Keeps only non-null entries whose runtime type is exactly SurveyModel, so
				// instances of derived types are left out.
				availableSurveys = new List<SurveyModel>();

				for (int si = 0; si < surveys.Count; si++) {
					if (surveys[si] != null) {
						if (surveys[si].GetType() == typeof(SurveyModel)) {
							availableSurveys.Add (surveys [si]);
						}
					}
				}

				// The list is built before the pickers are set. Setting a picker below can fire
				// its handler, which reloads the list again if the value changed.
				reloadSurveyList ();

				// Each picker is set to the translated form of its saved category, or to index 0
				// when nothing is saved.
				if ((SettingsLocal.Default.actualMainCategory != null) == true) {
					mainCategory_Picker.SelectedItem = Tools.getTranslatedCatItem (SettingsLocal.Default.actualMainCategory, 0);
				}
				else {
					mainCategory_Picker.SelectedIndex = 0;
				}

				if ((SettingsLocal.Default.actualSubCategory != null) == true) {
					subCategory_Picker.SelectedItem = Tools.getTranslatedCatItem (SettingsLocal.Default.actualSubCategory, 1);
				}
				else {
					subCategory_Picker.SelectedIndex = 0;
				}

				if ((SettingsLocal.Default.actualSubCategory1 != null) == true) {
					subCategory1_Picker.SelectedItem = Tools.getTranslatedCatItem(SettingsLocal.Default.actualSubCategory1, 2);
				}
				else {
					subCategory1_Picker.SelectedIndex = 0;
				}

				if ((SettingsLocal.Default.actualSubCategory2 != null) == true) {
					subCategory2_Picker.SelectedItem = Tools.getTranslatedCatItem(SettingsLocal.Default.actualSubCategory2,3);
				}
				else {
					subCategory2_Picker.SelectedIndex = 0;
				}
			}
			else
			{
				// No surveys could be loaded: the list is emptied and an error is shown, unless
				// the failure was a token mismatch.
				Items.Clear();

				if (SettingsLocal.Default.loadSurveyError != (int)AppProperties.Api_errors.tokenDoesntMatch)
				{
					showAlertLater();
				}
			}

			if (surveys != null) {
		
				// Check for Email Key
				if (AppProperties.UserEmail == null || AppProperties.UserEmail == "") {
					showAlertLater ();
				}
			}
		}

		/// <summary>
		/// Starts from availableSurveys and applies each saved category that is neither All nor
		/// "Titel", in order main to sub 2 with levels 1 to 4. Example: main "A" with the other
		/// levels on All applies only the level 1 filter. Items is then rebuilt from the result.
		/// </summary>
		private void reloadSurveyList()
		{
			Tools.copyListToList (availableSurveys, surveys);

			if (SettingsLocal.Default.actualMainCategory != Resources.AppResource.All && SettingsLocal.Default.actualMainCategory != "Titel") {
				surveys = Tools.filterSurveysByCategory (surveys,SettingsLocal.Default.actualMainCategory, 1);
			}

			if (SettingsLocal.Default.actualSubCategory != Resources.AppResource.All && SettingsLocal.Default.actualSubCategory != "Titel") {
				surveys = Tools.filterSurveysByCategory (surveys, SettingsLocal.Default.actualSubCategory, 2);
			}

			if (SettingsLocal.Default.actualSubCategory1 != Resources.AppResource.All && SettingsLocal.Default.actualSubCategory1 != "Titel") {
				surveys = Tools.filterSurveysByCategory (surveys, SettingsLocal.Default.actualSubCategory1, 3);
			}

			if (SettingsLocal.Default.actualSubCategory2 != Resources.AppResource.All && SettingsLocal.Default.actualSubCategory2 != "Titel") {
				surveys = Tools.filterSurveysByCategory (surveys, SettingsLocal.Default.actualSubCategory2, 4);
			}


			Items.Clear ();

			foreach (SurveyModel s in surveys) 
			{
				string title = s.title;
				string itemText = s.text;
				string surveyicon = s.extra.survey_image_path;


				// When several surveys are titled "Hilfe", the last one listed becomes the help
				// survey.
				if(s.title == "Hilfe") {
					helpSurvey = s;
				}

				// "\\n" is a literal backslash followed by n in the stored text; it is turned into
				// a real line break for display.
				itemText = itemText.Replace ("\\n", System.Environment.NewLine);
				title = title.Replace ("\\n", System.Environment.NewLine);

				this.Items.Add (new SimpleItem () { Title = title, Text = itemText, Icon = surveyicon, Model = s });
			}
		}

		/// <summary>
		/// Fire-and-forget: waits 100 ms, then shows the generic "no courses loaded" error on the
		/// page set by Init.
		/// </summary>
		async void showAlertLater()
		{
			await Task.Delay(100);
			await page.DisplayAlert(Resources.AppResource.Error, Resources.AppResource.Err_no_courses_loaded, Resources.AppResource.OK);
		}

		/// <summary>
		/// Only "openMenu" is handled. Cancelling the action sheet returns the abort text or null,
		/// which matches no branch, so nothing happens.
		/// </summary>
		public async Task NavCommandExecute(object s)
		{
			string pageType = (string)s;

			if (pageType == "openMenu") {

				string[] buttons = { Resources.AppResource.Home, Resources.AppResource.Help };
				string result = await page.DisplayActionSheet (Resources.AppResource.Menu, Resources.AppResource.Abort, null, buttons);

				if (result == Resources.AppResource.Home) {
					TapCommand.Execute ("home");
				}
				if (result == Resources.AppResource.Help) {
					openHelp ();
				}
				if(result == "Test") {
					MessagingModel msgModel = new MessagingModel ();
					MessagingCenter.Send<Object, MessagingModel> (this, "OpenPDF", msgModel);
				}
			}
		}

		/// <summary>
		/// Opens the help survey the same way as a tapped list item. It does nothing until
		/// reloadSurveyList has seen a survey titled "Hilfe".
		/// </summary>
		public void openHelp()
		{
			if (helpSurvey != null) {
				var msgModel = new MessagingModel();
				msgModel.extraObjects = new object[] { helpSurvey };
				nc.TapCommandExecute("surveyPages", "", helpSurvey.title, msgModel);
			}				
		}
			

		/// <summary>
		/// Scans the root folder for "survey-&lt;id&gt;.txt" files. Convert.ToInt32 throws if the
		/// part between prefix and extension is not a number. A file whose id is 0 always counts as
		/// found. An unlisted survey is first stamped with the current time; once that stamp is
		/// older than the deletion span plus 5 minutes, all its files are deleted. A listed survey
		/// has its stamp reset to DateTime.MinValue.
		/// </summary>
		public async Task checkDeletedSurveys(List<SurveyModel> survs)
		{
			IList<IFile> files = await fh.getFilesFromFolder ("");

			foreach (IFile file in files) {
				string filename = file.Name;

				if (filename.StartsWith ("survey-")) {

					int surveyID = Convert.ToInt32 (filename.Replace ("survey-", "").Replace (".txt", ""));

					bool fileIsFound = false;

					foreach (SurveyModel surv in surveys) {
						if (surv.id == surveyID || surveyID == 0) {
							fileIsFound = true;
							break;
						}
					}

					SurveyModel surveyLoaded = fh.loadSurveyFromFile (surveyID);

					if (fileIsFound == false)
					{
						if (surveyLoaded.deletedLocally == DateTime.MinValue) {
							surveyLoaded.deletedLocally = DateTime.Now;
							fh.saveSurveyToFile (surveyLoaded);
						} else {
							// More than the deletion timespan (days + 5 min for sync)
							if ((DateTime.Now - surveyLoaded.deletedLocally) > new TimeSpan (24*Constants.deletionTimespanDays, 5, 0)) {
								await deleteAllFilesWithSID (surveyID);
							}
						}
					}
					else
					{
						surveyLoaded.deletedLocally = DateTime.MinValue;
						fh.saveSurveyToFile (surveyLoaded);
					}					
				}
			}
		}

		/// <summary>
		/// Deletes the root files "survey-&lt;sid&gt;.txt", "result-&lt;sid&gt;-0.txt" and
		/// "moduleProps-&lt;sid&gt;.txt", then any matching files in the files, audio, pdf and
		/// photos folders. Each file is deleted only when the number left after removing its prefix
		/// and suffix parses and equals sid.
		/// </summary>
		public async Task deleteAllFilesWithSID(int sid)
		{
			IList<IFile> files = await fh.getFilesFromFolder ("");

			foreach (IFile file in files) {
				string filename = file.Name;

				if (filename.StartsWith ("survey-")) {
					int surveyID = -1;
					int.TryParse(filename.Replace ("survey-", "").Replace(".txt", ""), out surveyID);

					if (surveyID == sid)
					{
						await file.DeleteAsync();
					}
				}

				if (filename.StartsWith ("result-")) {
					int surveyID = -1;
					int.TryParse(filename.Replace ("result-", "").Replace("-0.txt",""), out surveyID);

					if (surveyID == sid)
					{
						await file.DeleteAsync();
					}
				}

				if (filename.StartsWith ("moduleProps-")) {
					int surveyID = -1;
					int.TryParse(filename.Replace ("moduleProps-", "").Replace(".txt", ""), out surveyID);

					if (surveyID == sid)
					{
						await file.DeleteAsync();
					}
				}
			}

			await deleteSurveyFilesInFolder ("files", sid);
			await deleteSurveyFilesInFolder ("audio", sid);
			await deleteSurveyFilesInFolder ("pdf", sid);
			await deleteSurveyFilesInFolder ("photos", sid);
		}

		/// <summary>
		/// Deletes the files in the folder whose names start with the id followed by "-" or "_".
		/// The separator keeps sid 1 from matching "12-a.jpg", while "1-a.jpg" and "1_a.jpg" are
		/// both deleted.
		/// </summary>
		public async Task deleteSurveyFilesInFolder(string folder, int sid)
		{
			IList<IFile> files = await fh.getFilesFromFolder (folder);

			foreach (IFile f in files) {
				string filename = f.Name;

				if(filename.StartsWith(sid.ToString() + "-") || filename.StartsWith(sid.ToString() + "_"))
				{
					await f.DeleteAsync();
				}
			}
		}

	}
}
