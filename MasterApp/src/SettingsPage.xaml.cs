/*
 * Builds the settings screen from its compiled XAML, fills its labels with localized text and the
 * app version, and hides the navigation bar.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Settings;

using Newtonsoft.Json.Linq;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

using Xamvvm;
using MasterApp.Resources;

using SkiaSharp;
using Microsoft.AppCenter.Analytics;

namespace MasterApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IBasePage<SettingsPageModel>
    {
        public SettingsPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the named labels stay null until the
            // XAML has been loaded.
            SetTextes();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void SetTextes()
        {
            forgotPassword.Text = AppResource.Forgot_Password;
            changePassword.Text = AppResource.Change_Password;
            VersionString.Text = "Version " + Tools.getAppVersion();
        }
    }
}
