/*
 * Runs a page that shows web content in a zoomable web view. Init finds the named controls on the
 * current page, builds the web view, wires up navigation and buttons, and loads the requested URL
 * after WebService adds its parameters. Navigating and Navigated switch the activity indicator and
 * the back button. They are called both by the web view's own events and by "webview" messages,
 * whose sender string names the event and whose string array carries a can-go-back flag and a URL.
 * The fields they use are set in Init, so Init must run before any message or button click
 * arrives.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamvvm;
using Xamarin.Forms;
using PCLStorage;
using MasterApp.Resources;

namespace MasterApp
{
    public class WebViewPageModel : BasePageModel
    {
        /// <summary>
        /// Runs the shared NavigationControl's tap handler, taken in the constructor.
        /// </summary>
        public ICommand TapCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField<ICommand>(value); }
        }

        public ICommand NavCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField<ICommand>(value); }
        }

        public string PageTitle
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        ContentPage page;
        NavigationControl nc;

        StackLayout webView_cnt;
        WebView webView;
        /// <summary>
        /// Records which web view kind is current, so Init rebuilds the view only when a different
        /// kind is asked for.
        /// </summary>
        bool isWK = false;
        Button backButton, forwardButton;
        NavigationBarView navigationBar;
        ActivityIndicator activity;


        /// <summary>
        /// Prefix that, with a PDF URL appended, gives an embedded viewer address; Navigating
        /// checks for it so it never redirects the viewer's own URL again.
        /// </summary>
        string googleString = "https://drive.google.com/viewerng/viewer?embedded=true&url=";

        /// <summary>
        /// Holds the url exactly as passed to Init, before any parameters are added.
        /// </summary>
        string home = "";

        /// <summary>
        /// Set false by Init and true once a load finishes.
        /// </summary>
        bool secondNavigation;
        string actualURL = "";
        string originalURL = "";
        bool isSimpleMode = false;
        /// <summary>
        /// Holds the can-go-back flag as a string from platform messages; it counts as true only
        /// when it equals "true".
        /// </summary>
        string actualCanGoBack = "";
        string caller = "";

        public WebViewPageModel()
        {
            nc = SettingsLocal.Default.NavigationControl;
            TapCommand = new BaseCommand(nc.TapCommandExecute);
            NavCommand = new BaseCommand(NavCommandExecute);

            // The sender string says which event happened. For "stop_loading", model[0] is the
            // can-go-back flag and model[1] is the URL, wrapped in WebNavigatedEventArgs so it
            // goes through Navigated.
            MessagingCenter.Subscribe<string, string[]>(this, "webview", (sender, model) =>
            {
                switch (sender)
                {
                    case "start_loading":
                        // Null arguments make Navigating skip its URL checks and only show the
                        // indicator.
                        Navigating(null, null);
                        break;
                    case "stop_loading":
                        WebNavigatedEventArgs e = new WebNavigatedEventArgs(new WebNavigationEvent(), null, model[1], new WebNavigationResult());
                        actualCanGoBack = model[0];
                        Navigated(null, e);
                        break;
                    case "canGoBack":
                        // In simple mode the back button stays visible as a close control, so
                        // history changes leave it alone.
                        if (!isSimpleMode)
                        {
                            actualCanGoBack = model[0];
                            if (model[0] == "true")
                            {
                                backButton.IsVisible = true;
                            }
                            else
                            {
                                backButton.IsVisible = false;
                                // On Android the back button stays visible even with no history.
                                if (Device.RuntimePlatform == "Android")
                                {
                                    backButton.IsVisible = true;
                                }
                            }
                        }
                        break;
                }
            });

            // In simple mode going back leaves the page; otherwise it moves back in the web
            // history.
            MessagingCenter.Subscribe<Object, string>(this, "WebViewGoBack", (sender, arg) =>
            {
                if (isSimpleMode)
                {
                    nc.popPage();
                }
                else
                {
                    Back(sender, null);
                }
            });
        }


        public void Init(string url, string title, bool simpleMode = false, string caller = "", bool removeHeaderFooter = true, bool useWK = false, bool checkTracking = true)//главный метод
        {
            isSimpleMode = simpleMode;

            page = (ContentPage)this.GetCurrentPage();

            // If tracking is not allowed and the check is requested, Init shows an error and
            // returns before any web view is built or loaded.
            if (!ConstantsCommon.appTrackingAllowed & checkTracking)
            {
               
                page.DisplayAlert(AppResource.Error, AppResource.Err_datacollection_not_allowed, AppResource.OK);
                return;
            }

            // The view is built on the first call or when the kind changes; otherwise the existing
            // view and its handlers are reused, so handlers are not attached twice.
            if (useWK != isWK || webView_cnt == null)
            {
                isWK = useWK;

                navigationBar = page.FindByName<NavigationBarView>("navigationBar");

                webView_cnt = page.FindByName<StackLayout>("webView_cnt");
                // Removes any earlier web view before the new one is added.
                webView_cnt.Children.Clear();

                if (isWK)
                    webView = new ZoomWebViewWK();
                else
                    webView = new ZoomWebView();

                webView.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
                webView.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
                webView_cnt.Children.Add(webView);

                webView.Navigating += (object sender, WebNavigatingEventArgs e) =>
                {
                    Navigating(sender, e);
                };
                webView.Navigated += (object sender, WebNavigatedEventArgs e) =>
                {
                    Navigated(sender, e);
                };

                // The page and its buttons are reused: their handlers are attached only once.
                bool handlersSet = backButton != null;
                backButton = page.FindByName<Button>("backButton");
                if (backButton != null && !handlersSet)
                {
                    backButton.Clicked += (object sender, EventArgs e) =>
                    {
                        if (isSimpleMode)
                        {
                            // Simple mode clears the view with about:blank, announces that on
                            // "webviewnav" and pops the page.
                            url = "about:blank";
                            webView.Source = url;
                            MessagingCenter.Send<string>(url, "webviewnav");
                            nc.popPage();
                        }
                        else
                            Back(sender, e);
                    };
                }
                forwardButton = page.FindByName<Button>("forwardButton");
                if (forwardButton != null)
                {
                    forwardButton.IsEnabled = false;
                    // Removing before adding keeps exactly one Forward handler across rebuilds.
                    forwardButton.Clicked -= Forward;
                    forwardButton.Clicked += Forward;
                }
            }

            // Shown first, then replaced below by the real URL.
            webView.Source = "gears.gif";

            home = url;

            bool simpleParamRequest = false;
            bool isForumLink = false;
            // Only the password-forgotten URL sets simpleParamRequest, which addURLParameters
            // receives as its second argument.
            if (url == Constants.URL_PasswordFogotten)
                    simpleParamRequest = true;

            if (simpleParamRequest)
            {
                url = WebService.addURLParameters(url, true, removeHeaderFooter);
            }
            else
            {
                if (isForumLink)
                    url = home;
                else
                    url = WebService.addURLParameters(url, false, removeHeaderFooter);
            }
            // Keeps the URL after its parameters are added.
            originalURL = url;
            webView.Source = url;

            PageTitle = title;

            activity = page.FindByName<ActivityIndicator>("activity");
            activity.IsVisible = true;
            activity.IsRunning = true;

            // Simple mode shows back as a close button; otherwise back is hidden except on
            // Android. Both branches hide the navigation bar.
            if (isSimpleMode)
            {
                backButton.IsVisible = true;
                navigationBar.IsVisible = false;
            }
            else
            {
                backButton.IsVisible = false;
                if (Device.RuntimePlatform == "Android")
                {
                    backButton.IsVisible = true;
                }
                navigationBar.IsVisible = false;
            }
            secondNavigation = false;

            navigationBar.setLayout(Application.Current.MainPage.Width);

        }



        /// <summary>
        /// Example: "files/a.pdf" becomes googleString followed by "files/a.pdf", appended without
        /// encoding.
        /// </summary>
        public void openPDFWithGoogle(string url)
        {
            url = googleString + url;
            webView.Source = url;
        }

        public void Back(object sender, EventArgs e)//кнопка назад
        {
            // Posts "go_back" with no argument; this class's own "webview" subscription expects a
            // string array, so it does not receive it. Any exception from GoBack is ignored.
            MessagingCenter.Send<string>("go_back", "webview");

            try
            {
                webView.GoBack();
            }
            catch (Exception)
            {
            }
        }

        public void Forward(object sender, EventArgs e)//кнопка вперед
        {
            // Only posts "go_forward"; the web view itself is not moved here.
            MessagingCenter.Send<string>("go_forward", "webview");
        }

        public void Reload()
        {
            // Re-sets the source to the current URL string, so the source must be a
            // UrlWebViewSource.
            webView.Source = ((webView.Source as UrlWebViewSource).Url).ToString();
        }

        public void Navigated(object sender, WebNavigatedEventArgs e)//загрузка прошла
        {
            // The startup message is shown on the first finished load only, because its flag is
            // then cleared.
            if (ConstantsCommon.showHideStartupMessageDialogue)
            {
                DisplayHelper.showHideMessageAlert(page);
                ConstantsCommon.showHideStartupMessageDialogue = false;
            }

            if (!isSimpleMode)
            {
                // Shows back when the platform reported history. Otherwise it hides back except on
                // Android, where it stays as it was.
                if (actualCanGoBack == "true")
                {
                    backButton.IsVisible = true;
                }
                else
                {
                    if (Device.RuntimePlatform != "Android")
                    {
                        backButton.IsVisible = false;
                    }
                }
            }

            activity.IsRunning = false;
            activity.IsVisible = false;

            secondNavigation = true;
        }

        public void Navigating(object sender, WebNavigatingEventArgs e)//загрузка
        {
            // The argument is null when called from a "start_loading" message.
            if (e != null)
            {
                actualURL = e.Url;
                // Example: for ".../Report.PDF" the file name lower-cased ends with ".pdf". Off
                // iOS the load is cancelled and reopened through the viewer, whose URL starts with
                // the prefix and so passes straight through next time. iOS loads it directly.
                if (System.IO.Path.GetFileName(e.Url).ToLower().EndsWith(".pdf") & !e.Url.StartsWith(googleString))
                {
                    if (Device.RuntimePlatform != "iOS")
                    {
                        e.Cancel = true;
                        openPDFWithGoogle(e.Url);
                    }
                }
            }

            activity.IsVisible = true;
            activity.IsRunning = true;
        }

        public async Task NavCommandExecute(object s)
        {
            // The parameter is cast to string and matched by name; "close" is the only case
            // listed.
            string command = (string)s;
            switch (command)
            {
                case "close":
                    break;
            }
        }


    }
}
