/*
 * Backs a settings page where the user enters login data, logs in or logs out. Init finds the
 * page's named controls, fills the entries from AppProperties and attaches the button and label
 * handlers, so it must run before saveData or setLayout, which use those controls. saveData stores
 * the entered credentials, may create a device ID, checks for logins on other devices and calls
 * the REST login; on failure it resets the stored account. Logout reuses saveData with the logout
 * flag set, so that same reset branch does the cleanup and shows the logout message instead.
 */
using MasterApp.Resources;
using MR.Gestures;
using System;
using System.Windows.Input;
using Xamarin;
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp
{
    public class SettingsPageModel: BasePageModel
    {
        NavigationControl nc;
        Xamarin.Forms.Button SaveButton;
        Xamarin.Forms.Button LogoutButton;
        Xamarin.Forms.ContentPage page;

        Xamarin.Forms.Entry UserName;
        Xamarin.Forms.Entry UserPassword;
        Xamarin.Forms.Entry SurveyPassword;

        MR.Gestures.Label changePWLabel;
        MR.Gestures.Label forgotPWLabel;

        NavigationBarView navBar;

        /// <summary>
        /// Set only by LogoutButton_Clicked; saveData reads it to skip the login call and pick the
        /// logout alert, and clears it on the offline return or after the logout alert.
        /// </summary>
        bool logout = false;

        public SettingsPageModel()
        {          
            this.nc = SettingsLocal.Default.NavigationControl;
            // The tap command goes to the navigation control shared through SettingsLocal.Default,
            // the same one the label handlers below use.
            this.TapCommand = new BaseCommand(nc.TapCommandExecute);
        }

        public void Init(string title)
        {
            // The cast requires the current page to be a ContentPage; any other page type throws
            // InvalidCastException here.
            page = (Xamarin.Forms.ContentPage)this.GetCurrentPage();
            PageTitle = title;
            Text1 = AppResource.Text_enter_userdata;
            Text2 = "";
            Name = AppResource.Username;
            Password = AppResource.Password;
            Save= AppResource.save;
            Logout = AppResource.Logout_small;
            SurvPassword = "Passwort für Nachweise";
            SaveButton = page.FindByName<Xamarin.Forms.Button>("SaveButton");
            // Detaching before attaching keeps one subscription per event even when Init runs
            // again on the same page, so a click never triggers saveData twice.
            SaveButton.Clicked -= saveData;
            SaveButton.Clicked += saveData;
            LogoutButton = page.FindByName<Xamarin.Forms.Button>("LogoutButton");
            LogoutButton.Clicked -= LogoutButton_Clicked;
            LogoutButton.Clicked += LogoutButton_Clicked;

            UserName = page.FindByName<Xamarin.Forms.Entry>("Username");
            UserPassword = page.FindByName<Xamarin.Forms.Entry>("Password");
            SurveyPassword = page.FindByName<Xamarin.Forms.Entry>("PasswordSurvey");
            changePWLabel = page.FindByName<MR.Gestures.Label>("changePassword");
            forgotPWLabel = page.FindByName<MR.Gestures.Label>("forgotPassword");
            navBar = page.FindByName<NavigationBarView>("navBar");

            UserName.Text = AppProperties.UserName;
            UserPassword.Text = AppProperties.UserPassword;
            SurveyPassword.Text = AppProperties.SurveyPassword;

            changePWLabel.Tapped -= ChangePW_Tapped;
            changePWLabel.Tapped += ChangePW_Tapped;
            forgotPWLabel.Tapped -= ForgotPW_Tapped;
            forgotPWLabel.Tapped += ForgotPW_Tapped;

            // The navigation bar is laid out for the width of the application's main page, not
            // this page.
            navBar.setLayout(Xamarin.Forms.Application.Current.MainPage.Width);
            setLayout();
        }

        private void ChangePW_Tapped(object sender, TapEventArgs e)
        {
            // Opens the password-change URL in the app's web view through the navigation control.
            nc.TapCommandExecute("webview", Constants.URL_Password, "Passwort ändern");
        }

        private void ForgotPW_Tapped(object sender, TapEventArgs e)
        {
            nc.TapCommandExecute("webview", Constants.URL_PasswordFogotten, "Passwort vergessen");
        }

        public async void saveData(object sender, EventArgs e)
        {
            // Without connectivity nothing in AppProperties has changed yet, so an offline logout
            // keeps the stored credentials and only shows the network alert.
            if (!Network.hasConnectivity())
            {
                logout = false;
                await page.DisplayAlert(AppResource.Network, AppResource.Err_no_login_possible, AppResource.OK);
                return;
            }
            bool loginSuccess = false;
            string enteredUser = UserName.Text;
            string enteredPassword = UserPassword.Text;
            string enteredSurveyPassword = SurveyPassword.Text;

            // A changed user name invalidates the stored user ID and the admin and no-logout flags
            // so that they cannot belong to the previous account.
            if (AppProperties.UserName != enteredUser)
            {
                AppProperties.UserID = ""; //nutzer war nicht eingeloggt oder wird gewechselt
                AppProperties.UserIsAdmin = false;
                AppProperties.UserDoesNotLogout = false;
            }

            AppProperties.UserName = enteredUser;
            AppProperties.UserPassword = enteredPassword;
            AppProperties.SurveyPassword = enteredSurveyPassword;

            // A device ID is made only while none is stored, and it is kept across later logins:
            // the SHA-512 of the user name plus the current time in milliseconds, e.g. user "anna"
            // at 1000 ms hashes "anna1000".
            if (Constants.useLoginTest && AppProperties.DeviceID == string.Empty)
            {
                Int64 ticks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;  //zur erlangung der eindeutigkeit 
                string hashme = enteredUser + ticks.ToString();
                hashme = DependencyService.Get<ISpecific>().getSHA512(hashme);
                AppProperties.DeviceID = hashme;
            }
            // During logout no login is attempted, so loginSuccess stays false and the reset
            // branch below runs.
            if (logout == false)
            {
                RestService rs = new RestService();
                // Admins and users with the no-logout flag skip the check for logins on other
                // devices.
                if (Constants.useLoginTest && !AppProperties.UserDoesNotLogout && !AppProperties.UserIsAdmin)
                {
                    bool testForLogin = await rs.TestDifferentDeviceIDs();
                    if (testForLogin)
                    {
                        // Choosing Abort returns before login, but the entered credentials are
                        // already stored above and reloadMenu is not set.
                        if (!await page.DisplayAlert(AppResource.Login, AppResource.Already_LoggedIn_Warning, AppResource.OK, AppResource.Abort))
                        {
                            return;
                        }
                    }
                }
                loginSuccess = await rs.userLogin();
            }

            if (loginSuccess)
            {
                await page.DisplayAlert(AppResource.Login, AppResource.Login_success, AppResource.OK); 
                // Push registration happens only after a successful login and only when push is
                // enabled.
                if (Constants.usePush)
                {
                    Network network = new Network(Constants.FTP_SSL);
                    network.registerPush(true);
                }
            }
            else
            {
                // A failed login and a logout both reset the account here: credentials, e-mail and
                // ID are emptied, admin mode is switched off and the main menu name goes back to
                // the constant default.
                AppProperties.UserName = "";
                AppProperties.UserPassword = "";
                AppProperties.UserEmail = "";
                AppProperties.UserID = "";
                AppProperties.MainMenuName = Constants.WP_Menu_Name;
                string alertTitle = AppResource.Login;
                string messageString = AppResource.Login_failed;
                if (logout)
                {
                    alertTitle = AppResource.Logout;
                    messageString = AppResource.Logout_success;
                    logout = false;
                }
                await page.DisplayAlert(alertTitle, messageString, AppResource.OK);
                AppProperties.UserIsAdmin = false;
                AppProperties.UserDoesNotLogout = false;
                SettingsLocal.Default.adminMode = false;
                AppProperties.UserGroups = "";
            }

            // Every path that reaches the end marks the menu for reloading, because login state or
            // user groups may have changed.
            SettingsLocal.Default.reloadMenu = true;
            setLayout();
        }

        public void setLayout()
        {
            // The change-password link is shown only while a user name is stored, which after a
            // failed login or logout is never the case.
            if (AppProperties.UserName == "")
            {
                changePWLabel.IsVisible = false;
            }
            else
            {
                changePWLabel.IsVisible = true;
            }
        }

        private void LogoutButton_Clicked(object sender, EventArgs e)
        {
            // Emptying the entries makes saveData store an empty user name. If one was stored, the
            // name comparison also clears the user ID and flags. saveData is async void and is not
            // awaited here.
            logout = true;
            UserName.Text = "";
            UserPassword.Text = "";
            saveData(sender, e);
        }

        /// <summary>
        /// The properties from here on are the page's bound texts and tap command, filled in the
        /// constructor and in Init.
        /// </summary>
        public ICommand TapCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField<ICommand>(value); }
        }

        public string PageTitle
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string Text1
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string Text2
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string Name
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string Password
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string SurvPassword
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string Save
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }

        public string Logout
        {
            get { return GetField<string>(); }
            set { SetField<string>(value); }
        }
    }
}
