/*
 * Runs the survey screen. It loads a survey from the server when online and not in offline mode,
 * and from the local file otherwise. From it, it builds the section list, the page icons for the
 * selected section and one page view per page, and only one of those views sits in pagesContainer
 * at a time. Other views drive it through MessagingCenter messages: switching pages, showing the
 * overlay, reporting progress, checking completion and continuing a batch upload. These handlers
 * share state such as actualSection, actualPage, current_page_index and inSearchMode, so Init must
 * run before any message arrives. Search shows a page of matching modules, and on narrow screens
 * showPageView and hidePageView swap between the lists and the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MasterApp.@static;
using MasterApp.Resources;
using MasterApp.@static.Models;
using MasterApp.Pages.Views;
using Newtonsoft.Json;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Input.AutoComplete;
using Xamarin.Forms;
using Xamvvm;
using static MasterApp.Pages.Views.SurveyPageIconsView;
using static MasterApp.Pages.Views.SurveySectionView;

namespace MasterApp
{
    public class SurvPageModel : BasePageModel
    {
        private NavigationControl nc;
        private ContentPage page;

        private FileHelpers fh;
        private RestService rs;
        SurveyModel survey;
        /// <summary>
        /// Index into pages of the page currently shown; set to -1 by deselectPages, which goLeft
        /// and goRight then treat as "before page 0".
        /// </summary>
        int current_page_index;

        StackLayout pagesContainer;
        StackLayout sectionsContainer;
        StackLayout pageIconsContainer;
        StackLayout pageBackButton;
        private AbsoluteLayout overlay;
        private ProgressBar progressBar;
        private Label progressLabel;
        private ActivityIndicator activity;
        private Button abortButton;

        RadAutoCompleteView searchInput;
        Button searchButton;
        /// <summary>
        /// One entry per name in survey.page_names_array, filled by createPages; an entry built
        /// with createUI false has no UI until switchPage or createAllPages builds it again.
        /// </summary>
        SurveyPageView[] pages;

        private ResultModel rm;
        /// <summary>
        /// Subtracted from the display width before that width is split between the sections and
        /// icons columns in the small layout.
        /// </summary>
        int widthGap = 40;
        /// <summary>
        /// Subtracted from the display width to size the page column when showPageView opens a page
        /// on a small layout.
        /// </summary>
        int arrowWidth = 50;

        private Network network;
        List<View> uploadModuleViews;
        List<ModuleModel> uploadModules;

        List<View> allFileModuleViews;
        List<ModuleModel> allFileModules;
        private Image burger;
        private TapGestureRecognizer burgerGesture;

        List<ModuleModel> allUploadFiles;
        List<View> allUploadViews;
        /// <summary>
        /// Number of media files pending upload, summed over all modules by saveAllMediaToServer;
        /// continueUpload stops once uploadIndex reaches this or the module count.
        /// </summary>
        int totalNumUploadFiles = 0;
        /// <summary>
        /// Position in allUploadViews of the next module whose upload continueUpload starts.
        /// </summary>
        int uploadIndex = 0;

        /// <summary>
        /// Only while this is set does a ContinueGlobalUpload message start the next module's
        /// upload, so uploads started elsewhere do not chain.
        /// </summary>
        bool globalUploadRunning = false;
        bool tapsDisabled = false;

        /// <summary>
        /// One completion flag per page name, written by checkCompleted and shown by the
        /// "openPages" list; indexes count hidden pages too.
        /// </summary>
        bool[] pagesCompleted;

        /// <summary>
        /// Polled by the download and delete loops before each file, so an abort takes effect
        /// between files.
        /// </summary>
        bool abortFileTransfer;

        /// <summary>
        /// The view whose download is being awaited in downloadAllFiles; AbortFileTransfer cancels
        /// it directly when it is set.
        /// </summary>
        ShowFileModuleView currentDownloadView;

        ColumnDefinition sectionsContainerColDef;
        ColumnDefinition pageIconsContainerColDef; 
        ColumnDefinition pagesContainerColDef;
        bool isSmallLayout;
        double actualDisplayWidth;
        /// <summary>
        /// Share of the usable width given to the sections column in the small layout. For example,
        /// a width of 400 gives (400 - 40) * 0.65 = 234 to sections and 126 to the icons.
        /// </summary>
        double sectionsWidth = 0.65;

        SimpleTableModel[] sections;
        /// <summary>
        /// Index of the selected section. -1 means none is selected, which makes setSearch and the
        /// PageIconClicked handler treat every section as eligible.
        /// </summary>
        int actualSection;
        /// <summary>
        /// Per section, the PageModel entries of its pages; their page field indexes into pages.
        /// </summary>
        PageModel[][] sectionPageArray;
        SurveySectionView surveySectionView;

        SurveyPageIconsView pageIconsView;
        /// <summary>
        /// Selected page for search scoping; compared against each module's page field minus one,
        /// and -1 means no page filter.
        /// </summary>
        int actualPage;

        SearchHelper searchHelper;
        /// <summary>
        /// Modules indexed as [section][page][module], the source setSearch filters into
        /// searchModules.
        /// </summary>
        ModuleModel[][][] sectionPageModels;
        List<ModuleModel> searchModules;
        /// <summary>
        /// Set after doSearch shows results; the next switchPage or saveAllData rebuilds every page
        /// from the result file and clears it.
        /// </summary>
        bool inSearchMode = false;

        /// <summary>
        /// When set, ReloadData shows only the modules in moduleIDsToShow; createGivenModules
        /// clears it after that one use.
        /// </summary>
        bool showGivenModules;
        List<ModuleModel> modulesToShow = new List<ModuleModel>();
        int[] moduleIDsToShow = null;

        /// <summary>
        /// True when any section has a nonzero timing_amount; enables the course start date
        /// bookkeeping and the time-based unlocking in setSearch.
        /// </summary>
        bool timingFound;

        private ViewModel _vm;

        /// <summary>
        /// Wires the commands and all MessagingCenter handlers. Every handler reads fields such as
        /// page, survey, pages and the layouts, so they only work after an Init has filled them.
        /// </summary>
        public SurvPageModel()
        {
            nc = SettingsLocal.Default.NavigationControl;
            fh = new FileHelpers();
            TapCommand = new BaseCommand(nc.TapCommandExecute);
            NavCommand = new BaseCommand(NavCommandExecute);
            tapsDisabled = false;
            globalUploadRunning = false;

            MessagingCenter.Subscribe<object, bool>(this, "ForceLayout", (sender, arg) => {
                page.ForceLayout();
            });

            // Maps a page name to the position among non-hidden pages before it. Pages past the
            // end of pages_hidden_array count as visible. For example, names A, B, C with hidden
            // flags 0, 1, 0 and action "C" gives runIdx 1 when C matches, so switchTo is 1. An
            // unmatched name switches to 0.
            MessagingCenter.Subscribe<object, string>(this, "PageViewSelected", (sender, action) => {
                int switchTo = 0;
                int runIdx = 0;

                for (int i = 0; i < survey.page_names_array.Length; i++)
                {
                    if (action == survey.page_names_array[i])
                    {
                        switchTo = runIdx;
                        break;
                    }

                    if ((survey.pages_hidden_array.Length > i && survey.pages_hidden_array[i] == 0) 
                         || survey.pages_hidden_array.Length <= i)
                    {
                        runIdx++;
                    }
                }

                switchPage(switchTo);
            });

            MessagingCenter.Subscribe<object, string[]>(this, "DisplayActionSheet", async (sender, arg) => {
                // The chosen label (or the cancel label AppResource.Abort) is passed back to the
                // requester under "DisplayActionSheetAnswer".
                string answer = await page.DisplayActionSheet(AppResource.Menu, AppResource.Abort, null, arg);
                MessagingCenter.Send<object, string>(this, "DisplayActionSheetAnswer", answer);
            });

            MessagingCenter.Subscribe<object, string[]>(this, "DisplayAlert", async (sender, arg) => {
                // arg holds the title, the message and the cancel button text, in that order.
                await page.DisplayAlert(arg[0], arg[1], arg[2]);
            });

            // bools[0] shows or hides the overlay, and bools[1] picks the progress bar over the
            // spinner. The optional bools[2] also shows the abort button, and text[0], if present,
            // becomes the label.
            MessagingCenter.Subscribe<object, MessagingModel>(this, "DisplayOverlay", (sender, arg) => {
                MessagingModel msg = arg;

                overlay.IsVisible = msg.bools[0];
                // Hidden first, so the abort button only appears in the progress-bar case with
                // bools[2] set.
                abortButton.IsVisible = false;

                if (msg.text != null && msg.text.Length > 0)
                {
                    progressLabel.Text = msg.text[0];
                    progressLabel.IsVisible = true;
                }
                else
                {
                    progressLabel.Text = "";
                    progressLabel.IsVisible = false;
                }

                if (msg.bools[1])
                {
                    progressBar.IsVisible = true;
                    activity.IsVisible = false;

                    if (msg.bools.Length > 2 && msg.bools[2])
                    {
                        abortButton.IsVisible = true;
                    }
                }
                else
                {
                    progressBar.IsVisible = false;

                    // A spinner is shown only while the overlay itself is shown.
                    if (!msg.bools[0])
                    {
                        activity.IsVisible = false;
                    }
                    else
                    {
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                    }
                }

                // Resetting on hide makes the next progress display start from zero.
                if (!msg.bools[0])
                {
                    progressBar.Progress = 0.0;
                }
            });

            MessagingCenter.Subscribe<object, long[]>(this, "FileTransferProgressOverlay", (sender, args) => {
                // args[1] is a percentage; 45 becomes a bar value of 0.45.
                progressBar.Progress = args[1] / 100.0;
            });

            MessagingCenter.Subscribe<object, string>(this, "UploadResultToServer", (sender, args) => {
                sendDataToServer();
            });

            MessagingCenter.Subscribe<object, string>(this, "CheckPagesCompleted", (sender, args) => {
                checkCompleted();
            });

            MessagingCenter.Subscribe<object, MessagingModel>(this, "ContinueGlobalUpload", (sender, arg) => {
                // Each finished module upload sends this message, which starts the next one until
                // continueUpload runs out of modules.
                if (globalUploadRunning)
                {
                    continueUpload();
                }
            });

            MessagingCenter.Subscribe<object, MessagingModel>(this, "OrientationChange", (sender, args) => {
                // doubles[0] is the new width and doubles[1] the new height.
                setLayout(args.doubles[0], args.doubles[1]);
            });

            MessagingCenter.Subscribe<object, MessagingModel>(this, "SectionClicked", (sender, args) => {
                // Choosing a new section rebuilds its icons and opens its first page, or empties
                // the page area if the section has no pages.
                if (args.longs[0] != actualSection)
                {
                    actualSection = (int)args.longs[0];
                    setSectionBorder((int)args.longs[0]);
                    createPageIcons();
                    
                    if (sectionPageArray[actualSection].Length > 0)
                    {
                        switchPage(sectionPageArray[actualSection][0].page);
                    }
                    else
                    {
                        if (pagesContainer.Children.Count > 0)
                        {
                            pagesContainer.Children.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // Tapping the selected section again clears both the section and page
                    // selection, so the next search covers everything.
                    if (!Constants.simpleSearch)
                    {
                        actualSection = -1;
                        setSectionBorder(actualSection);
                        deselectPages();
                    }
                }

                // Rebuilds the search suggestions for the new selection; with simple search they
                // always cover all unlocked data, so they are not rebuilt.
                if (!Constants.simpleSearch)
                {
                    setSearch(false);
                }
            });

            MessagingCenter.Subscribe<object, MessagingModel>(this, "PageIconClicked", (sender, args) => {
                int pageNumber = (int)args.longs[0];
                
                // In simple search on a small layout, tapping the current page again still reopens
                // it, because the page view may have been hidden by the back button. It is also
                // reopened when the pages list has taken its place.
                if (pageNumber != current_page_index || (Constants.simpleSearch && isSmallLayout) || !pagesContainer.Children.Contains(pages[pageNumber]))
                {
                    switchPage(pageNumber);
                    setPageBorder(pageNumber);
                    if (isSmallLayout)
                    {
                        showPageView();
                    }
                    // With no section selected, for example after a search, selects the section
                    // that holds the tapped page so both borders match.
                    if (actualSection == -1)
                    {
                        foreach (PageModel[] pageArr in sectionPageArray)
                        {
                            foreach (PageModel pm in pageArr)
                            {
                                if (pm.page == pageNumber)
                                {
                                    actualSection = pm.section;
                                    setSectionBorder(actualSection);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Tapping the page that is already open deselects it instead.
                    if (!Constants.simpleSearch)
                    {
                        deselectPages();
                    }
                }
                if (!Constants.simpleSearch)
                {
                    setSearch(false);
                }
            });
        }

        /// <summary>
        /// Opens a single module of a survey, looked up by sid with an access check. If the survey
        /// comes back null, only the layouts needed for the message are looked up, and the password
        /// message is shown instead.
        /// </summary>
        public async Task Init(int sid, int mid, int install, AppURLModel urlModel)
        {
            page = this.GetCurrentPage<SurvPageModel>();
            if (rs == null)
            {
                rs = new RestService();
            }

            SurveyModel s = await rs.getSurveyByID(sid, false, urlModel.check_access, install);
            if (s != null)
            {
                string title = s.title;
                // After ReloadData, createGivenModules shows only this module instead of page 0.
                moduleIDsToShow = new int[] { mid } ;
                Init(title, s, true);
                // Not opened from the survey list, so going back loads the list.
                ConstantsCommon.returnFromSurvey = false;
            }
            else
            {
                page = this.GetCurrentPage<SurvPageModel>();
                // This path skips the synchronous Init, so the views createEmptyPage and setLayout
                // touch are looked up here.
                overlay = page.FindByName<AbsoluteLayout>("overlay");
                overlay.IsVisible = false;
                pagesContainer = page.FindByName<StackLayout>("pagesContainer");
                sectionsContainer = page.FindByName<StackLayout>("sectionsContainer");
                pageIconsContainer = page.FindByName<StackLayout>("pageIconsContainer");
                // setLayout (OrientationChange) uses these too.
                sectionsContainerColDef = page.FindByName<ColumnDefinition>("sectionsContainerColDef");
                pageIconsContainerColDef = page.FindByName<ColumnDefinition>("pageIconsContainerColDef");
                pagesContainerColDef = page.FindByName<ColumnDefinition>("pagesContainerColDef");
                pageBackButton = page.FindByName<StackLayout>("BackButton");
                searchInput = page.FindByName<RadAutoCompleteView>("autoComplete");
                // The cached page may still show an earlier survey's title and page column.
                this.PageTitle = "";
                setLayout(Application.Current.MainPage.Width, Application.Current.MainPage.Height);
                createEmptyPage("Das Passwort ist nicht korrekt, bitte geben Sie das korrekte Passwort in den Einstellungen an.");
            }
        }

        /// <summary>
        /// Main setup: looks up the named views, attaches their handlers, resets page and section
        /// state, and starts loading the result model and survey data. Handlers are added with +=
        /// each time this runs.
        /// </summary>
        public void Init(string title, SurveyModel s, bool showModules = false)
        {
            survey = s;
            page = this.GetCurrentPage<SurvPageModel>();
            // Marks a normal entry from the survey list; the other Init overwrites it after this
            // returns.
            ConstantsCommon.returnFromSurvey = true;

            showGivenModules = showModules;
            if (!showModules)
            {
                // With no given modules, the ID list is empty so nothing is filtered.
                moduleIDsToShow = new int[] { };
            }

            // Turns a literal backslash-n in the title into a real line break.
            this.PageTitle = title.Replace(@"\n", System.Environment.NewLine);
            pagesContainer = page.FindByName<StackLayout>("pagesContainer");
            sectionsContainer = page.FindByName<StackLayout>("sectionsContainer");
            pageIconsContainer = page.FindByName<StackLayout>("pageIconsContainer");
            sectionsContainerColDef = page.FindByName<ColumnDefinition>("sectionsContainerColDef");
            pageIconsContainerColDef = page.FindByName<ColumnDefinition>("pageIconsContainerColDef");
            pagesContainerColDef = page.FindByName<ColumnDefinition>("pagesContainerColDef");

            pageBackButton = page.FindByName<StackLayout>("BackButton");
            pageBackButton.IsVisible = false;

            searchInput = page.FindByName<RadAutoCompleteView>("autoComplete");
            searchInput.Watermark = AppResource.Search + "...";
            searchInput.SuggestionItemSelected += (sender, e) =>
            {
                string text = ((SearchObject)e.DataItem).Name.ToString();
                searchInput.Text = text;
                doSearch(text);
            };

            searchButton = page.FindByName<Button>("searchButton");
            searchButton.Clicked += (sender, e) =>
            {
                doSearch(searchInput.Text);
            };
            searchButton.Text = AppResource.Search;

            overlay = page.FindByName<AbsoluteLayout>("overlay");
            progressBar = page.FindByName<ProgressBar>("progressbar_total");
            progressLabel = page.FindByName<Label>("progressbar_label");
            activity = page.FindByName<ActivityIndicator>("activity1");

            abortButton = page.FindByName<Button>("abortButton");
            abortButton.Clicked += (sender, e) => {
                AbortFileTransfer();
            };

            burger = page.FindByName<Image>("burger");
            burgerGesture = page.FindByName<TapGestureRecognizer>("burgerGesture");
            burger.IsVisible = true;
            burger.IsEnabled = true;
            tapsDisabled = false;

            // Black at 70% opacity, so the survey stays faintly visible behind the overlay.
            overlay.BackgroundColor = new Color(0, 0, 0, 0.7);

            // Sized by page_names, while the page loops use page_names_array.
            pagesCompleted = new bool[survey.page_names.Length];
            for (int i = 0; i < pagesCompleted.Length; i++)
            {
                pagesCompleted[i] = false;
            }

            // getResultModel is async void, so it runs on without being awaited and rm may still
            // be unset when ReloadData starts.
            getResultModel();

            current_page_index = 0;
            actualSection = 0;
            actualPage = 0;

            uploadModuleViews = null;
            uploadModules = null;

            // ReloadData is not awaited, so setLayout runs as soon as ReloadData reaches its first
            // await.
            ReloadData(survey.id);
            setLayout(Application.Current.MainPage.Width, Application.Current.MainPage.Height);
        }

        /// <summary>
        /// Prefers the local result file. Without one it fetches a result model from the server,
        /// stamps the current user and saves it. Offline and without a file, rm stays unset and
        /// only the spinner is stopped.
        /// </summary>
        public async void getResultModel()
        {
            string localFilePathResult = fh.getLocalFilePathResult(survey.id);

            if (fh.exists(localFilePathResult))
            {
                rm = fh.loadResultFromFile(survey.id);
            }
            else
            {
                if (Network.hasConnectivity() && !SettingsLocal.Default.globalOfflineMode)
                {
                    rs = new RestService();
                    rm = await rs.getResultModel(-1, survey.id);
                    rm.user = AppProperties.UserName;
                    fh.saveResultToFile(rm, survey.id);
                }
                else
                {
                    activity.IsVisible = false;
                    activity.IsRunning = false;
                }
            }
        }

        /// <summary>
        /// Fetches or loads the survey, records the course start date when sections are timed, then
        /// builds sections, icons and pages and sets up search. An empty or missing survey shows an
        /// error message instead.
        /// </summary>
        public async Task ReloadData(int id)
        {
            inSearchMode = false;

            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, false })); // Activity

            // Also needed offline: the course start date is sent whenever there is connectivity.
            if (rs == null)
            {
                rs = new RestService();
            }

            if (Network.hasConnectivity() && !SettingsLocal.Default.globalOfflineMode)
            {
                // The fresh server copy replaces the survey and is saved so it can be loaded
                // offline later.
                survey = await rs.getSurveyByID(id, survey.isDemoModel);
                if (survey != null)
                {
                    fh.saveSurveyToFile(survey);
                }
            }
            else
            {
                survey = fh.loadSurveyFromFile(id);
            }

            if (survey != null)
            {
                // A survey with no sections, modules or pages is shown as unavailable, like a
                // missing one.
                if (survey.num_sections == 0 || survey.num_modules == 0 || survey.num_pages == 0)
                {
                    MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, false })); // Activity
                    createEmptyPage(AppResource.Err_data_not_available);
                }
                else
                {
                    timingFound = false;
                    foreach (SurveySectionExtra extra in survey.section_extra)
                    {
                        if (extra.timing_amount != 0)
                        {
                            timingFound = true;
                        }
                    }

                    bool courseStartSaved = false;

                    // The start date is stored per survey and user as a JSON list in
                    // AppProperties.CourseTimings. Single-module views skip this, so opening one
                    // module does not start a course.
                    if (timingFound && !showGivenModules)
                    {
                        List<SurveyTimingModel> timings;
                        string actualTimings = AppProperties.CourseTimings;
                        if (actualTimings != string.Empty)
                        {
                            timings = JsonConvert.DeserializeObject<List<SurveyTimingModel>>(actualTimings);
                            foreach (SurveyTimingModel timingModel in timings)
                            {
                                // A saved entry for this survey and user wins, parsed with the
                                // de-DE culture it was written in.
                                if (timingModel.sid == survey.id && timingModel.uid == int.Parse(AppProperties.UserID))
                                {
                                    courseStartSaved = true;
                                    survey.timing_start_date = DateTime.Parse(timingModel.start_date, new System.Globalization.CultureInfo("de-DE"));
                                }
                            }
                            // No saved entry: the start is now, but the date the server returns
                            // replaces it when there is connectivity. The result is then appended
                            // to the stored list.
                            if (!courseStartSaved)
                            {
                                survey.timing_start_date = DateTime.Now;
                                SurveyTimingModel timing = new SurveyTimingModel();
                                timing.sid = survey.id;
                                timing.uid = int.Parse(AppProperties.UserID);
                                // Written with the de-DE short date and time pattern ("g"), so it
                                // parses back with the same culture.
                                timing.start_date = survey.timing_start_date.ToString("g", new System.Globalization.CultureInfo("de-DE"));

                                if (Network.hasConnectivity())
                                {
                                    SurveyTimingModel startDateTimingModel = await rs.setSurveyStartDate(timing);
                                    survey.timing_start_date = DateTime.Parse(startDateTimingModel.start_date, new System.Globalization.CultureInfo("de-DE"));
                                }

                                // Formatted again because the server may have returned a different
                                // start date.
                                timing.start_date = survey.timing_start_date.ToString("g", new System.Globalization.CultureInfo("de-DE"));
                                timings.Add(timing);
                                AppProperties.CourseTimings = JsonConvert.SerializeObject(timings);
                            }
                            timings = null;
                        }
                        else
                        {
                            // No stored timings at all: the list starts with just this survey's
                            // entry, built the same way.
                            timings = new List<SurveyTimingModel>();
                            survey.timing_start_date = DateTime.Now;
                            SurveyTimingModel timing = new SurveyTimingModel();
                            timing.sid = survey.id;
                            timing.uid = int.Parse(AppProperties.UserID);
                            timing.start_date = survey.timing_start_date.ToString("g", new System.Globalization.CultureInfo("de-DE"));

                            if (Network.hasConnectivity())
                            {
                                SurveyTimingModel startDateTimingModel = await rs.setSurveyStartDate(timing);
                                survey.timing_start_date = DateTime.Parse(startDateTimingModel.start_date, new System.Globalization.CultureInfo("de-DE"));
                            }

                            timing.start_date = survey.timing_start_date.ToString("g", new System.Globalization.CultureInfo("de-DE"));
                            timings.Add(timing);
                            AppProperties.CourseTimings = JsonConvert.SerializeObject(timings);
                            timings = null;
                            timing = null;
                        }
                    }

                    // Both lookups must exist before createSections and setSearch run.
                    sectionPageArray = survey.createSectionPageArray();
                    sectionPageModels = survey.createSectionPageModelArray();

                    // The && stops at the first step that returns false, so pages are only built
                    // when sections exist. In that case the overlay stays up and no search is set
                    // up.
                    if (createSections() && createPageIcons() && createPages())
                    {
                        if (showGivenModules)
                        {
                            createGivenModules();
                        }

                        if (Constants.simpleSearch)
                        {
                            // Simple search offers suggestions from all unlocked data; otherwise
                            // they follow the current section and page.
                            setSearch(true);
                        }
                        else
                        {
                            setSearch(false);
                        }
                        MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, false }));
                        checkCompleted();
                        setSectionBorder(actualSection);
                    }
                }
            }
            else
            {
                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, false })); // Activity
                createEmptyPage(AppResource.Err_data_not_available);
            }
        }

        /// <summary>
        /// Admin menu action that restarts the course clock. With connectivity it asks the server
        /// to reset the start date, then updates this survey and user's entry in CourseTimings or
        /// adds one. Without connectivity nothing changes.
        /// </summary>
        public async Task resetSurveyStartDateAsync()
        {
            if (Network.hasConnectivity())
            {
                survey.timing_start_date = DateTime.Now;
                SurveyTimingModel timing = new SurveyTimingModel();
                timing.sid = survey.id;
                timing.uid = int.Parse(AppProperties.UserID);
                timing.start_date = survey.timing_start_date.ToString("g", new System.Globalization.CultureInfo("de-DE"));

                SurveyTimingModel startDateTimingModel = await rs.setSurveyStartDate(timing, true);
                survey.timing_start_date = DateTime.Parse(startDateTimingModel.start_date, new System.Globalization.CultureInfo("de-DE"));
                timing.start_date = survey.timing_start_date.ToString("g", new System.Globalization.CultureInfo("de-DE"));

                string actualTimings = AppProperties.CourseTimings;
                if (actualTimings != string.Empty)
                {
                    List<SurveyTimingModel> timings = JsonConvert.DeserializeObject<List<SurveyTimingModel>>(actualTimings);
                    bool courseStartSaved = false;
                    foreach (SurveyTimingModel timingModel in timings)
                    {
                        if (timingModel.sid == survey.id && timingModel.uid == int.Parse(AppProperties.UserID))
                        {
                            AppProperties.CourseTimings = JsonConvert.SerializeObject(timings);
                            timingModel.start_date = timing.start_date;
                            courseStartSaved = true;
                        }
                    }
                    if (!courseStartSaved)
                    {
                        timings.Add(timing);
                    }
                    // This final write is what stores the updated or appended entry.
                    AppProperties.CourseTimings = JsonConvert.SerializeObject(timings);
                }
                else
                {
                    List<SurveyTimingModel> timings = new List<SurveyTimingModel>();
                    timings.Add(timing);
                    AppProperties.CourseTimings = JsonConvert.SerializeObject(timings);
                }
                timing = null;
            }
        }

        /// <summary>
        /// Handles the button commands passed as strings; unknown commands are ignored.
        /// </summary>
        public async Task NavCommandExecute(object o)
        {
            string command = (string)o;

            switch (command)
            {
                case "openPages":
                    {
                        if (pagesContainer.Children.Count > 0)
                        {
                            pagesContainer.Children.RemoveAt(0);
                        }

                        // Sized by num_pages and filled with visible pages only, so runIdx counts
                        // positions in the list while i indexes names and completion flags.
                        SurveyPageModel[] lst = new SurveyPageModel[survey.num_pages];

                        int runIdx = 0;
                        for (int i = 0; i < survey.page_names_array.Length; i++)
                        {
                            if ((survey.pages_hidden_array.Length > i && survey.pages_hidden_array[i] == 0) 
                                || survey.pages_hidden_array.Length <= i)
                            {
                                lst[runIdx] = new SurveyPageModel(survey.page_names_array[i], pagesCompleted[i]);
                                runIdx++;
                            }
                        }

                        pagesContainer.Children.Add(new PagesView(lst));
                        if (isSmallLayout)
                        {
                            showPageView();
                        }
                        break;
                    }
                case "goLeft":
                    {
                        int target_page_index;

                        // Clamped at 0. From a deselected state (-1) the target becomes 0, so page
                        // 0 opens; on page 0 nothing happens.
                        target_page_index = current_page_index - 1;
                        if (target_page_index < 0)
                        {
                            target_page_index = 0;
                        }
                        if (target_page_index == current_page_index)
                        {
                            break;
                        }

                        switchPage(target_page_index);

                        break;
                    }
                case "goRight":
                    {
                        int target_page_index;

                        // Clamped at the last page. From -1 the target is 0, and on the last page
                        // nothing happens.
                        target_page_index = current_page_index + 1;
                        if (target_page_index >= survey.num_pages)
                        {
                            target_page_index = survey.num_pages - 1;
                        }
                        if (target_page_index == current_page_index)
                        {
                            break;
                        }

                        switchPage(target_page_index);

                        break;
                    }
                case "saveAllData":
                    {
                        // Ignored while taps are disabled.
                        if (tapsDisabled)
                            break;

                        saveAllData();
                        break;
                    }
                case "backFromPage":
                    {
                        hidePageView();
                        break;
                    }
                case "openMenu":
                    {
                        if (!tapsDisabled)
                        {
                            // Three entries for everyone, plus two admin entries. The answer is
                            // matched by comparing its text with the same labels, so cancelling
                            // matches none.
                            int length = 3;
                            if (AppProperties.UserIsAdmin)
                            {
                                length = 5;
                            }
                            string[] allButtons = new string[length];
                            allButtons[0] = AppResource.Home;
                            allButtons[1] = AppResource.Load_all_data;
                            allButtons[2] = AppResource.Help;
                            if (AppProperties.UserIsAdmin)
                            {
                                allButtons[3] = "[Admin] Zeit für Freigabe zurücksetzen";
                                allButtons[4] = "[Admin] Alle Dateien des Kurses löschen";
                            }
                            string answer = await page.DisplayActionSheet(AppResource.Menu, AppResource.Abort, null, allButtons);
                            if (answer == AppResource.Home)
                            {
                                this.TapCommand.Execute("home");
                            }
                            else if (answer == AppResource.Help)
                            {
                                MessagingCenter.Send<object, string>(this, "OpenPage", "help");
                            }
                            else if (answer == AppResource.Load_all_data)
                            {
                                downloadAllFiles();
                            }
                            else if (answer == "[Admin] Zeit für Freigabe zurücksetzen")
                            {
                                // Neither call is awaited; the menu returns while they run.
                                resetSurveyStartDateAsync();
                            }
                            else if (answer == "[Admin] Alle Dateien des Kurses löschen")
                            {
                                deleteAllFiles();
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows page new_page_index in the page area. It leaves search mode first, rebuilding all
        /// pages if needed. A page without UI is built here behind the overlay, and both
        /// current_page_index and actualPage are set to the new index.
        /// </summary>
        public void switchPage(int new_page_index)
        {
            rebuildPagesAfterSearch();
            inSearchMode = false;

            if (pagesContainer.Children.Count > 0)
            {
                pagesContainer.Children.RemoveAt(0);
            }

            if (pages[new_page_index] == null || !pages[new_page_index].uiCreated)
            {
                createPage(new_page_index, true, true);
            }
            pagesContainer.Children.Add(pages[new_page_index]);

            current_page_index = new_page_index;
            actualPage = current_page_index;
        }

        /// <summary>
        /// The search results have module views of their own, so answers given there are newer
        /// than the pages built before: these are built again (without UI) from the result file.
        /// </summary>
        void rebuildPagesAfterSearch()
        {
            if (inSearchMode)
            {
                for (int i = 0; i < pages.Length; i++)
                {
                    createPage(i, false, false);
                }
            }
        }

        /// <summary>
        /// Builds one SimpleTableModel per section name, with text taken from section_textes_array
        /// when present. It replaces the section view and returns false only when there are no
        /// sections.
        /// </summary>
        public bool createSections()
        {

            int num_sections = survey.section_names_array.Length;
            if (num_sections == 0)
            {
                return false;
            }

            sections = new SimpleTableModel[num_sections];
            for (int i = 0; i < num_sections; i++)
            {
                string text = "";
                if (survey.section_textes_array != null && survey.section_textes_array.Length > i &&
                   survey.section_textes_array[i] != null)
                {
                    text = survey.section_textes_array[i];
                }
                sections[i] = new SimpleTableModel(survey.section_names_array[i], text, i);
            }

            if (sectionsContainer.Children.Count > 0)
            {
                sectionsContainer.Children.RemoveAt(0);
            }

            surveySectionView = new SurveySectionView(sections, survey);
            sectionsContainer.Children.Add(surveySectionView);

            return true;
        }

        public void setSectionBorder(int section)
        {
            surveySectionView.setBorder(section);
        }

        /// <summary>
        /// Rebuilds the icons for actualSection. A section with no pages gets none and the load
        /// goes on, so the pages are still built.
        /// </summary>
        public bool createPageIcons()
        {
            if (pageIconsContainer.Children.Count > 0)
            {
                pageIconsContainer.Children.RemoveAt(0);
            }

            if (sectionPageArray[actualSection].Length == 0)
            {
                return true;
            }

            pageIconsView = new SurveyPageIconsView(sectionPageArray[actualSection], survey.id);
            // Not awaited; the icons fill in after the view is added.
            pageIconsView.createPageIconsAsync();
            pageIconsContainer.Children.Add(pageIconsView);

            return true;
        }

        /// <summary>
        /// Clears the page selection and its icon border; setSearch and the icon handlers treat -1
        /// as "no page".
        /// </summary>
        public void deselectPages()
        {
            actualPage = -1;
            current_page_index = -1;
            setPageBorder(actualPage);
        }

        public void setPageBorder(int page)
        {
            // No icons view yet when the first section has no pages.
            pageIconsView?.setBorder(page);
        }

        /// <summary>
        /// Allocates one view per page name and builds each page. When
        /// Constants.loadActualSiteModulesOnly is set, only page 0 gets its UI now and the rest are
        /// built on first switch. Returns false when the survey has no modules.
        /// </summary>
        public bool createPages()
        {
            pages = new SurveyPageView[survey.page_names_array.Length];

            if (survey.getModulesArray().Length == 0)
            {
                return false;
            }

            int index = 0;
            for (int i = 0; i < survey.page_names_array.Length; i++)
            {
                if (Constants.loadActualSiteModulesOnly && index != 0)
                {
                    createPage(index, false, false);
                }
                else
                {
                    createPage(index, false, true);
                }

                index++;
            }

            // In given-modules mode the page area is left to createGivenModules.
            if (!showGivenModules)
            {
                if (pagesContainer.Children.Count > 0)
                {
                    pagesContainer.Children.RemoveAt(0);
                }
                pagesContainer.Children.Add(pages[0]);
                current_page_index = 0;
            }

            return true;
        }

        /// <summary>
        /// Builds the UI of every page that lacks it, without the overlay; needed before code reads
        /// each page's moduleViews.
        /// </summary>
        public void createAllPages()
        {
            for (int i = 0; i < pages.Length; i++)
            {
                if (pages[i] == null || !pages[i].uiCreated)
                {
                    createPage(i, false, true);
                }
            }
        }

        /// <summary>
        /// Replaces pages[pageIndex] with a new view built from that page's modules. The view
        /// builds its UI only when createUI is set, and the overlay spinner is shown around it when
        /// showOverlay is set.
        /// </summary>
        public void createPage(int pageIndex, bool showOverlay = true, bool createUI = true)
        {
            if (showOverlay)
            {
                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, false })); // Activity
            }
            pages[pageIndex] = new SurveyPageView(survey.getModulesArray()[pageIndex], survey, survey.page_names_array[pageIndex], createUI);
            if (showOverlay)
            {
                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, false })); // Activity
            }
        }

        /// <summary>
        /// Clears all three containers and puts the message in sectionsContainer, which stays
        /// visible in both layouts. Always returns true.
        /// </summary>
        public bool createEmptyPage(string text)
        {
            Label l = new Label
            {
                HeightRequest = 100,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                Text = text,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            if (pagesContainer.Children.Count > 0)
            {
                pagesContainer.Children.RemoveAt(0);
            }
            if (sectionsContainer.Children.Count > 0)
            {
                sectionsContainer.Children.RemoveAt(0);
            }
            if (pageIconsContainer.Children.Count > 0)
            {
                pageIconsContainer.Children.RemoveAt(0);
            }
            sectionsContainer.Children.Add(l);
            current_page_index = 0;

            return true;
        }

        /// <summary>
        /// Collects, in ID order, every module whose id is in moduleIDsToShow and shows them on one
        /// untitled page with nothing selected. Null page arrays are skipped, and a module found on
        /// several pages is added once per page.
        /// </summary>
        public bool createGivenModules()
        {
            showGivenModules = false;
            if (pagesContainer.Children.Count > 0)
            {
                pagesContainer.Children.RemoveAt(0);
            }

            List<ModuleModel> modulesToShow = new List<ModuleModel>();
            foreach (int mid in moduleIDsToShow)
            {
                foreach (ModuleModel[] modelArray in survey.getPageModulesArray())
                {
                    if (modelArray != null)
                    {
                        foreach (ModuleModel model in modelArray)
                        {
                            if (model.id == mid)
                            {
                                modulesToShow.Add(model);
                            }
                        }
                    }
                }
            }

            pagesContainer.Children.Add(new SurveyPageView(modulesToShow.ToArray(), survey, "", true));

            actualSection = -1;
            setSectionBorder(actualSection);
            deselectPages();
            if (isSmallLayout)
            {
                showPageView();
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the search suggestions from modules of unlocked sections. With useAllData,
        /// every unlocked module is searched; otherwise only the selected section and page, where
        /// -1 means any.
        /// </summary>
        public void setSearch(bool useAllData = false)
        {
            searchInput.SuggestionViewHeight = 380;

            if (searchModules == null)
            {
                searchModules = new List<ModuleModel>();
            }
            else
            {
                searchModules.Clear();
            }

            // Cumulative unlock time: each section adds timing_amount * timing_unit minutes to the
            // total. It unlocks once now is past the start plus the total up to and including it.
            // For example, a section with amount 2 and unit 60 after an untimed one unlocks 120
            // minutes after the start. Locked sections still add their minutes.
            int passedMinutes = 0;
            for (int i = 0; i < sectionPageModels.Length; i++)
            {
                if (timingFound)
                {
                    SurveySectionExtra sectionExtra = survey.getSurveySectionExtraWithID(i);
                    if (sectionExtra != null)
                    {
                        passedMinutes += sectionExtra.timing_amount * sectionExtra.timing_unit;
                    }
                    DateTime now = DateTime.Now;
                    DateTime surveyStart = survey.timing_start_date.AddMinutes(passedMinutes);
                    if (now <= surveyStart)
                    {
                        continue;
                    }
                }

                for (int j = 0; j < sectionPageModels[i].Length; j++)
                {
                    for (int m = 0; m < sectionPageModels[i][j].Length; m++)
                    {
                        if (useAllData || i == actualSection || actualSection == -1)
                        {
                            // The module's page field is compared after subtracting one against
                            // actualPage.
                            if (useAllData || sectionPageModels[i][j][m].page - 1 == actualPage || actualPage == -1)
                            {
                                searchModules.Add(sectionPageModels[i][j][m]);
                            }
                        }
                    }
                }
            }

            if (searchHelper == null)
            {
                searchHelper = new SearchHelper(searchModules);
            }
            else
            {
                searchHelper.searchModels = searchModules;
            }

            // Search matches against keywords and titles.
            searchHelper.searchHaystack = (int)SearchHelper.SearchHaystack.KEYWORDSTITLE;

            if (searchHelper.searchMode == (int)SearchHelper.SearchMode.CONTAINS)
            {
                searchInput.CompletionMode = CompletionMode.Contains;
            }

            var keywords = searchHelper.getKeywords();
            var suggestions = new List<SearchObject>();
            foreach (string searchText in keywords)
            {
                suggestions.Add(new SearchObject(searchText));
            }

            // A new view model with the suggestions is bound to the input below.
            _vm = new ViewModel(new ObservableCollection<SearchObject>(suggestions));

            try
            {
                searchInput.BindingContext = _vm;
            }
            catch (Exception e)
            {
            }
            
            // Contains matching is set whatever the search mode is.
            searchInput.CompletionMode = CompletionMode.Contains;
        }

        /// <summary>
        /// Shows the modules matching text on a page titled "Suche" and clears the section and page
        /// selection. On a small layout it opens the page view. inSearchMode is set last, so the
        /// next page switch or save rebuilds the normal pages from the result file.
        /// </summary>
        public void doSearch(string text)
        {
            List<ModuleModel> searchResults = searchHelper.DoModelSearch(text);

            if (pagesContainer.Children.Count > 0)
            {
                pagesContainer.Children.RemoveAt(0);
            }
            pagesContainer.Children.Add(new SurveyPageView(searchResults.ToArray(), survey, "Suche", true));

            if (isSmallLayout)
            {
                showPageView();
            }

            actualSection = -1;
            setSectionBorder(actualSection);
            deselectPages();

            if (!Constants.simpleSearch)
            {
                setSearch(false);
            }
            inSearchMode = true;
        }

        /// <summary>
        /// Below 640 wide, the sections and icons columns share the width minus widthGap and the
        /// page column is collapsed and hidden. At 640 or wider, only visibility changes and the
        /// column widths are left as they are. The search field is made narrower than the screen by
        /// 84 on iOS and by 120 elsewhere.
        /// </summary>
        public void setLayout(double width, double height)
        {
            this.pageBackButton.IsVisible = false;
            actualDisplayWidth = width;

            if (width < 640)
            {
                this.sectionsContainerColDef.Width = new GridLength((width - widthGap) * sectionsWidth);
                this.pageIconsContainerColDef.Width = new GridLength((width - widthGap) * (1.0 - sectionsWidth));
                this.sectionsContainer.IsVisible = true;
                this.pageIconsContainer.IsVisible = true;
                this.pagesContainerColDef.Width = new GridLength(0.1, GridUnitType.Star);
                this.pagesContainer.IsVisible = false;
                isSmallLayout = true;
            }
            else
            {
                this.sectionsContainer.IsVisible = true;
                this.pageIconsContainer.IsVisible = true;
                this.pagesContainer.IsVisible = true;
                isSmallLayout = false;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.searchInput.WidthRequest = width - 84;
            }
            else
            {
                this.searchInput.WidthRequest = width - 120;
            }
        }

        /// <summary>
        /// Small layout only: collapses both lists and gives the page column the width minus
        /// arrowWidth; for example, 400 becomes 350. It also shows the back button.
        /// </summary>
        public void showPageView()
        {
            this.sectionsContainerColDef.Width = new GridLength(0.1, GridUnitType.Star);
            this.pageIconsContainerColDef.Width = new GridLength(0.1, GridUnitType.Star);
            this.sectionsContainer.IsVisible = false;
            this.pageIconsContainer.IsVisible = false;
            this.pagesContainerColDef.Width = new GridLength(actualDisplayWidth - arrowWidth);
            this.pagesContainer.IsVisible = true;
            this.pageBackButton.IsVisible = true;
        }

        /// <summary>
        /// Undoes showPageView using the main page's current width rather than actualDisplayWidth.
        /// </summary>
        public void hidePageView()
        {
            double width = Application.Current.MainPage.Width;
            this.sectionsContainerColDef.Width = new GridLength((width - widthGap) * sectionsWidth);
            this.pageIconsContainerColDef.Width = new GridLength((width - widthGap) * (1.0 - sectionsWidth));
            this.sectionsContainer.IsVisible = true;
            this.pageIconsContainer.IsVisible = true;
            this.pagesContainerColDef.Width = new GridLength(0.1, GridUnitType.Star);
            this.pagesContainer.IsVisible = false;
            this.pageBackButton.IsVisible = false;
        }

        /// <summary>
        /// Sets the flag so the download and delete loops stop before their next file. It cancels
        /// the running download directly or, with none recorded, broadcasts "abortDonwload", and
        /// hides the overlay.
        /// </summary>
        public void AbortFileTransfer()
        {
            abortFileTransfer = true;
            if (currentDownloadView != null)
            {
                currentDownloadView.AbortDownload();
            }
            else
            {
                MessagingCenter.Send<object, string>(this, "abortDonwload", "");
            }

            overlay.IsVisible = false;
        }

        /// <summary>
        /// Deletes every present course file, page by page. The loop stops when abortFileTransfer
        /// is set; the flag is cleared first, so an earlier aborted download does not stop it.
        /// </summary>
        public async void deleteAllFiles()
        {
            // Uses the list of all file modules, not just the outdated ones, and deletes only
            // those whose file exists.
            createAllModulesAndModuleViews();
            ModuleModel[] moduleArray = allFileModules.ToArray();
            View[] moduleViewArray = allFileModuleViews.ToArray();
            abortFileTransfer = false;

            for (int i = 0; i < moduleArray.Length; i++)
            {
                if (abortFileTransfer)
                {
                    break;
                }

                ModuleModel model = moduleArray[i];
                ShowFileModuleView view = (ShowFileModuleView)moduleViewArray[i];

                if (view.exists)
                {
                    string originalFileName = fh.getOriginalFileName(model);
                    await view.deleteFile();
                }
            }
        }

        /// <summary>
        /// Fills allFileModules with every visible file module that has elements, and uploadModules
        /// with those needing a download. The lists hold modules and their views at matching
        /// positions. Building all pages first makes each page's moduleViews available.
        /// </summary>
        public void createAllModulesAndModuleViews()
        {
            createAllPages();

            uploadModuleViews = new List<View>();
            uploadModules = new List<ModuleModel>();
            allFileModules = new List<ModuleModel>();
            allFileModuleViews = new List<View>();

            int globNumToUpload = 0;
            // Saved per-module state keyed by module id; a module with no entry counts as not
            // viewed and not updated.
            Dictionary<int, ModuleProps> props = fh.LoadModulePropsFromFile(survey.id);

            foreach (SurveyPageView pView in pages)
            {
                int moduleIdx = 0;
                foreach (ModuleModel model in pView.modules)
                {
                    if (model.hidden == 1)
                    {
                        // Hidden modules still advance moduleIdx, keeping modules and moduleViews
                        // aligned.
                        moduleIdx++;
                        continue;
                    }
                    if (model.slug == "send_image" || model.slug == "send_pdf" ||
                        model.slug == "send_video" || model.slug == "send_htmlzip")
                    {
                        ShowFileModuleView moduleView = (ShowFileModuleView)pView.moduleViews[moduleIdx];
                        if (model.elements != null && model.elements.Count > 0)
                        {
                            bool viewed = false;
                            bool elementUpdated = false;
                            ModuleProps prop;
                            if (props.TryGetValue(model.id, out prop))
                            {
                                if (model.elements[0].updated > prop.updatedTimestamp)
                                {
                                    elementUpdated = true;
                                }
                                viewed = prop.viewed;
                            }

                            // Queued when the file is missing, when its size does not match and it
                            // was never viewed, or when the server element is newer than the saved
                            // timestamp. For example, an existing file with a size mismatch that
                            // was viewed and not updated gives !(false || true) = false and is not
                            // queued.
                            if ((!(moduleView.sizeMatch || viewed) || !moduleView.exists)
                                || elementUpdated)
                            {
                                globNumToUpload++;
                                uploadModuleViews.Add(pView.moduleViews[moduleIdx]);
                                uploadModules.Add(model);
                            }
                            allFileModuleViews.Add(pView.moduleViews[moduleIdx]);
                            allFileModules.Add(model);
                        }
                    }
                    moduleIdx++;
                }
            }
        }

        /// <summary>
        /// Downloads each outdated course file in turn, then prefetches the page icons of every
        /// section behind a progress overlay. If nothing was outdated, it reports that all data is
        /// current. When the login test finds another device, it alerts and stops before anything.
        /// </summary>
        public async void downloadAllFiles()
        {
            if (Constants.useLoginTest)
            {
                if (await rs.TestDifferentDeviceIDs())
                {
                    MessagingCenter.Send<object, string[]>(this, "DisplayAlert", new string[] { AppResource.Error, AppResource.Logged_in_other, AppResource.OK });
                    return;
                }
            }

            createAllModulesAndModuleViews();
            ModuleModel[] moduleArray = uploadModules.ToArray();
            View[] moduleViewArray = uploadModuleViews.ToArray();
            // Cleared before the loop so an earlier abort does not stop this run; an abort ends
            // only the download loop, and the icon step below still runs.
            abortFileTransfer = false;

            for (int i = 0; i < moduleArray.Length; i++)
            {
                if (abortFileTransfer)
                {
                    break;
                }

                ModuleModel model = moduleArray[i];
                string originalFileName = fh.getOriginalFileName(model);
                // The label shows the file name and its position, such as 2/5 for the second of
                // five queued files.
                string text = AppResource.File + ": " + originalFileName + " \n " + (i + 1) + "/" + uploadModules.Count;

                currentDownloadView = (ShowFileModuleView)moduleViewArray[i];
                await currentDownloadView.downloadFile(true, text);
            }

            // Downloads run one at a time, so the connection is closed only after the last one.
            fh.getNetwork().disconnect();
            currentDownloadView = null;

            int num_icons = 0;

            foreach (PageModel[] pageArray in sectionPageArray)
            {
                num_icons += pageArray.Length;
            }
            
            progressBar.Progress = 0;
            progressLabel.Text = AppResource.Icon + " 0 / " + num_icons;
            progressBar.IsVisible = true;
            progressLabel.IsVisible = true;
            overlay.IsVisible = true;

            int icons_done = 0;
            // Progress is set before each section, so with sections of 2, 0 and 4 pages the label
            // reads 0/6, 2/6 and 2/6, and the overlay closes after the last section.
            for (int i = 0; i < sectionPageArray.Length; i++)
            {
                progressLabel.Text = AppResource.Icon + "s " + icons_done + " / " + num_icons;
                progressBar.Progress = icons_done / ((double)num_icons);
                SurveyPageIconsView sectionPageIconsView = new SurveyPageIconsView(sectionPageArray[i], survey.id);
                await sectionPageIconsView.createPageIconsAsync();
                icons_done += sectionPageArray[i].Length;
            }

            overlay.IsVisible = false;
            progressLabel.Text = "";
            progressLabel.IsVisible = false;
            progressBar.Progress = 0;
            progressBar.IsVisible = false;

            if (moduleArray.Length == 0)
            {
                MessagingCenter.Send<object, string[]>(this, "DisplayAlert", new string[] { AppResource.Download, AppResource.Info_all_data_up_to_date, AppResource.OK });
            }
        }

        /// <summary>
        /// Saves pending text from text modules through their own views. It optionally confirms
        /// with an alert, then sends "CheckPagesCompleted", which runs checkCompleted through the
        /// constructor's handler. Pages are rebuilt first if search results were shown.
        /// </summary>
        public void saveAllData(bool showAlert = true)
        {
            rebuildPagesAfterSearch();
            ResultModel rm = fh.loadResultFromFile(survey.id);
            bool isStored = false;
            if (rm.result != null)
            {
                isStored = rm.result.ToArray().Length != 0;
            }

            int index = 0;
            foreach (SurveyPageView pageView in pages)
            {
                if (pageView != null)
                {
                    int moduleIndex = 0;
                    foreach (ModuleModel model in pageView.modules)
                    {
                        switch (model.slug)
                        {
                            case "text_long":
                                {
                                    LongTextModuleView view = (LongTextModuleView)pageView.moduleViews[moduleIndex];
                                    view.saveText();
                                    break;
                                }
                            case "text_short":
                                {
                                    ShortTextModuleView view = (ShortTextModuleView)pageView.moduleViews[moduleIndex];
                                    view.saveText();
                                    break;
                                }
                            case "single_choice":
                                {
                                    SingleChoiceModuleView sc = (SingleChoiceModuleView)pageView.moduleViews[moduleIndex];
                                    break;
                                }
                            case "multiple_choice":
                                {
                                    MultipleChoiceModuleView mc = (MultipleChoiceModuleView)pageView.moduleViews[moduleIndex];
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }

                        moduleIndex++;
                    }

                    index++;
                }
            }

            if (showAlert)
            {
                MessagingCenter.Send<object, string[]>(this, "DisplayAlert", new string[] { "Daten speichern", "Die Daten wurden auf Ihrem Gerät gespeichert.", "OK" });
            }

            MessagingCenter.Send<object, string>(this, "CheckPagesCompleted", "");
        }

        /// <summary>
        /// Recomputes pagesCompleted from the module views and returns early, leaving the flags as
        /// they were, when no results are stored. Modules are checked in order; other slugs keep
        /// the last value. The first incomplete module marks the page incomplete, so text_short
        /// complete, info, single_choice incomplete gives false.
        /// </summary>
        public void checkCompleted()
        {
            ResultModel rm = fh.loadResultFromFile(survey.id);
            if (rm.result == null || rm.result.ToArray().Length == 0)
            {
                return;
            }
            int index = 0;
            foreach (SurveyPageView pageView in pages)
            {
                int moduleIndex = 0;
                bool isPageCompleted = true;
                if (pages == null)
                {
                    isPageCompleted = false;
                }
                else
                {
                    foreach (ModuleModel model in pageView.modules)
                    {
                        switch (model.slug)
                        {
                            case "text_long":
                                {
                                    LongTextModuleView view = (LongTextModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = view.isCompleted();
                                    break;
                                }
                            case "text_short":
                                {
                                    ShortTextModuleView view = (ShortTextModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = view.isCompleted();
                                    break;
                                }
                            case "single_choice":
                                {
                                    SingleChoiceModuleView scs = (SingleChoiceModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = scs.isCompleted();
                                    break;
                                }
                            case "multiple_choice":
                                {
                                    MultipleChoiceModuleView mcs = (MultipleChoiceModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = mcs.isCompleted();
                                    break;
                                }
                            case "upload_image":
                                {
                                    TakePhotoModuleView view = (TakePhotoModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = view.isCompleted();
                                    break;
                                }
                            case "upload_video":
                                {
                                    TakeVideoModuleView view = (TakeVideoModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = view.isCompleted();
                                    break;
                                }
                            case "upload_audio":
                                {
                                    RecordAudioModuleView view = (RecordAudioModuleView)pageView.moduleViews[moduleIndex];
                                    isPageCompleted = view.isCompleted();
                                    break;
                                }
                            default:
                                break;
                        }

                        if (!isPageCompleted)
                        {
                            break;
                        }
                        else
                        {
                            moduleIndex++;
                        }
                    }
                    pagesCompleted[index] = isPageCompleted;

                    index++;
                }
            }
        }

        /// <summary>
        /// Counts media files waiting on image, video and audio modules and asks before starting
        /// the chained upload. With none, it offers to send the survey results instead. Without
        /// connectivity it alerts and returns.
        /// </summary>
        public async Task saveAllMediaToServer()
        {
            if (!Network.hasConnectivity())
            {
                await page.DisplayAlert("Netzwerk", "Es besteht keine Internetverbindung. Um Daten an den Server übrtragen zu können, muss eine Internetverbindung bestehen.", "OK");
                return;
            }
            int index = 0;
            totalNumUploadFiles = 0;
            int pageCount = 0;

            allUploadFiles = new List<ModuleModel>();
            allUploadViews = new List<View>();

            foreach (SurveyPageView pageView in pages)
            {
                if (pageView != null)
                {
                    int moduleIndex = 0;
                    foreach (ModuleModel model in pageView.modules)
                    {
                        switch (model.slug)
                        {
                            case "upload_image":
                                {
                                    TakePhotoModuleView view = (TakePhotoModuleView)pageView.moduleViews[moduleIndex];
                                    int numToUpload = view.getNumUploadFiles();
                                    index++;

                                    if (numToUpload > 0)
                                    {
                                        allUploadFiles.Add(model);
                                        allUploadViews.Add(view);
                                    }
                                    totalNumUploadFiles += numToUpload;

                                    break;
                                }
                            case "upload_video":
                                {
                                    TakeVideoModuleView view = (TakeVideoModuleView)pageView.moduleViews[moduleIndex];
                                    int numToUpload = view.getNumUploadFiles();
                                    index++;

                                    if (numToUpload > 0)
                                    {
                                        allUploadFiles.Add(model);
                                        allUploadViews.Add(view);
                                    }
                                    totalNumUploadFiles += numToUpload;

                                    break;
                                }
                            case "upload_audio":
                                {
                                    RecordAudioModuleView view = (RecordAudioModuleView)pageView.moduleViews[moduleIndex];
                                    int numToUpload = view.getNumUploadFiles();
                                    index++;

                                    if (numToUpload > 0)
                                    {
                                        allUploadFiles.Add(model);
                                        allUploadViews.Add(view);
                                    }
                                    totalNumUploadFiles += numToUpload;

                                    break;
                                }
                            default:
                                break;
                        }

                        moduleIndex++;
                    }
                    pageCount++;
                }
            }

            uploadIndex = 0;
            // Set before the question, so a later ContinueGlobalUpload message can chain even if
            // the user cancels here.
            globalUploadRunning = true;

            if (totalNumUploadFiles > 0)
            {
                string answer = await page.DisplayActionSheet("Sollen " + totalNumUploadFiles + " Medien hochgeladen werden?", "Abbrechen", null, "Ja");
                if (answer == "Ja")
                {
                    continueUpload();
                }
            }
            else
            {
                string answer = await page.DisplayActionSheet("Es sind keine Medien zum Übertragen vorhanden. Sollen die Befragungsergebnisse übertragen werden?", "Abbrechen", null, "Ja");
                if (answer == "Ja")
                {
                    sendDataToServer();
                }
            }
        }

        /// <summary>
        /// Starts the upload of one module and advances the index; the next module starts when its
        /// view sends ContinueGlobalUpload.
        /// </summary>
        public void continueUpload()
        {
            // totalNumUploadFiles counts files while the index counts modules, so the module count
            // is the bound that usually applies. With two modules holding 3 and 1 files, uploads
            // stop after index 2.
            if (uploadIndex >= totalNumUploadFiles || uploadIndex >= allUploadViews.Count)
            {
                globalUploadRunning = false;
                return;
            }

            View v = allUploadViews[uploadIndex];
            switch (allUploadFiles[uploadIndex].slug)
            {
                case "upload_image":
                    {
                        TakePhotoModuleView uploadView = (TakePhotoModuleView)v;
                        uploadView.uploadFiles(null, null);
                        break;
                    }
                case "upload_video":
                    {
                        TakeVideoModuleView uploadView = (TakeVideoModuleView)v;
                        uploadView.uploadFiles(null, null);
                        break;
                    }
                case "upload_audio":
                    {
                        RecordAudioModuleView uploadView = (RecordAudioModuleView)v;
                        uploadView.uploadFiles(null, null);
                        break;
                    }
                default:
                    break;
            }

            uploadIndex++;
        }

        /// <summary>
        /// Saves locally without an alert, then uploads the stored result model behind an "Upload
        /// läuft" overlay. Without connectivity it alerts and returns.
        /// </summary>
        public async Task sendDataToServer()
        {
            saveAllData(false);

            if (!Network.hasConnectivity())
            {
                await page.DisplayAlert("Netzwerk", "Es besteht keine Internetverbindung. Um Daten an den Server übrtragen zu können, muss eine Internetverbindung bestehen.", "OK");
                return;
            }

            // Reloaded from the file so the upload includes what saveAllData just stored.
            rm = fh.loadResultFromFile(survey.id);

            if (rm != null)
            {
                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, false }, new string[] { "Upload läuft" })); // Activity

                await rs.uploadResult(rm);

                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, false })); // Activity
            }
        }

        /// <summary>
        /// Set in the constructor to BaseCommand(nc.TapCommandExecute); the menu's Home entry runs
        /// it with "home".
        /// </summary>
        public ICommand TapCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Set in the constructor to BaseCommand(NavCommandExecute), which takes the command name
        /// as its parameter.
        /// </summary>
        public ICommand NavCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Set by Init with real line breaks in place of literal backslash-n.
        /// </summary>
        public string PageTitle
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }
    }
}
