/*
 * Starts the Xamarin.Forms app. It wires the Xamvvm page factory, shows a navigation page whose
 * root is the cached MasterAppPageModel page, and checks connectivity on start and on resume.
 * Offline and slow-connection prompts appear on that root page. Their outcome is kept in
 * SettingsLocal.Default fields, whose counters space out repeat prompts across checks.
 */
using System;
using Xamarin.Forms;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using MasterApp.Resources;


using MasterApp;
using Xamvvm;
using DLToolkit.Forms.Controls;

using System.Linq;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Badge.Plugin;

namespace MasterApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Root page on which every network alert is shown; it is assigned in the constructor.
        /// </summary>
        ContentPage page;
        MasterAppPageModel pageModel;
        public App()
        {
            InitializeComponent();

            FlowListView.Init();

            var factory = new XamvvmFormsFactory(this); 
            // The factory must be current before the GetPageFromCache calls below, because they
            // resolve pages through it.
            XamvvmCore.SetCurrentFactory(factory);
            factory.RegisterNavigationPage<MainNavigationPageModel>(() => this.GetPageFromCache<MasterAppPageModel>());

            MainPage = this.GetPageFromCache<MainNavigationPageModel>() as NavigationPage;

            // Fetched through the same page cache that the navigation page root uses, so page and
            // pageModel belong to that root.
            var masterAppPage = this.GetPageFromCache<MasterAppPageModel>();
			page = masterAppPage as ContentPage;
            pageModel = masterAppPage.GetPageModel<MasterAppPageModel>();
            pageModel.Init();



		    NavigationPage.SetHasNavigationBar(this, false);

			// Each launch starts online; only the slow-connection prompts set this to true.
			SettingsLocal.Default.globalOfflineMode = false;
        }

        protected override void OnStart()
        {
			// Not awaited, so AppCenter starts and the badge clears while an alert may still be
			// open.
			checkInternetConnection();

            AppCenter.Start("ios={ios-app-secret};android={android-app-secret};",
                typeof(Analytics), typeof(Crashes));

            CrossBadge.Current.ClearBadge();

            SettingsLocal.Default.adminMode = AppProperties.UserIsAdmin;

        }



        async void showSlowConnectionMessage()
        {
            // DisplayAlert returns true for its accept button, here the one labelled
            // AppResource.No, and false for the one labelled AppResource.Yes.
            bool answer = await page.DisplayAlert("Netzwerk", AppResource.Err_no_wlan_connection_slow, AppResource.No, AppResource.Yes);
            if (answer == true)
            {
                SettingsLocal.Default.globalOfflineMode = true;
            }
            else
            {
                SettingsLocal.Default.globalOfflineMode = false;
                SettingsLocal.Default.networkSlowCount = 0;
            }
        }

        async void showSlowConnectionMessageSheet()
        {
            // The result is the tapped button's text: No as cancel, no destruction button, then
            // Yes and Hide. A dismissed sheet matches neither Yes nor Hide and falls to the last
            // branch.
            var result = await page.DisplayActionSheet(AppResource.Err_no_wlan_connection_slow, AppResource.No, null, AppResource.Yes, AppResource.Button_Hide_Alert);

            if (result == AppResource.Yes)
            {
                SettingsLocal.Default.globalOfflineMode = true;
            }
            else if (result == AppResource.Button_Hide_Alert)
            {
                SettingsLocal.Default.globalOfflineMode = false;
                SettingsLocal.Default.hideNetworkSlowAlert = true;
            }
            else
            {
                SettingsLocal.Default.globalOfflineMode = false;
                SettingsLocal.Default.hideNetworkSlowAlert = false;
                // Setting 1 restarts the gap count, so the sheet comes back after enough further
                // slow checks.
                SettingsLocal.Default.networkSlowCount = 1;
            }
        }

		async void checkInternetConnection()
		{
			// The offline path spaces out the no-internet hint with networkHintCount, and the
			// online path below resets that count.
			if (Network.hasConnectivity() == false)
			{
                // The hint shows when the count is 0 or above the gap and it was not hidden,
                // otherwise the count grows.
                // If the gap were 3, after OK sets 1, three checks raise it to 4 and the fifth
                // check shows it.
                if ((SettingsLocal.Default.networkHintCount > Constants.networkHintGap
                    || SettingsLocal.Default.networkHintCount == 0) && !SettingsLocal.Default.hideNetworkHintAlert)
                {
                    var answer = await page.DisplayAlert(
                        AppResource.Network,
                        AppResource.Err_no_internet_for_all_funcions,
                        AppResource.OK, AppResource.Button_Hide_Alert);
                    if (answer == true)
                    {
                        SettingsLocal.Default.networkHintCount = 1;
                        SettingsLocal.Default.hideNetworkHintAlert = false;
                    }
                    else
                    {
                        // Once hidden, the hint is not shown again, since only answering OK clears
                        // this flag; the count just keeps growing.
                        SettingsLocal.Default.hideNetworkHintAlert = true;
                    }
                }
                else
                {
                    SettingsLocal.Default.networkHintCount = SettingsLocal.Default.networkHintCount + 1;
                }
			}
			else
			{
                // Any connection resets the hint count to 0, so the next offline check shows the
                // hint at once unless it was hidden.
                SettingsLocal.Default.networkHintCount = 0;
                var connectTypes = CrossConnectivity.Current.ConnectionTypes;
                // Slow means neither WiFi nor a Desktop connection type present.
                if (!connectTypes.Contains(ConnectionType.WiFi)
                    && !connectTypes.Contains(ConnectionType.Desktop)
				   )
				{
                    if ((SettingsLocal.Default.networkSlowCount > Constants.slowCountGap ||
                        SettingsLocal.Default.networkSlowCount == 0)
                        && !SettingsLocal.Default.hideNetworkSlowAlert)
					{
                        // Not awaited, so the count below is set to 1 before the user answers; the
                        // sheet's last branch may set it to 1 again.
                        showSlowConnectionMessageSheet();
                        SettingsLocal.Default.networkSlowCount = 1;
					}
                    else
                    {
                        SettingsLocal.Default.networkSlowCount = SettingsLocal.Default.networkSlowCount + 1;
                    }

				}
			}
		}

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // Refreshes the root page model's data before the network is checked again.
            pageModel.ReloadData();
            checkInternetConnection();


            CrossBadge.Current.ClearBadge();

            if (SettingsLocal.Default.pageIconsDownloaded != null)
            { 
                // Empties the downloaded page icon list on each resume; a null list is left as it
                // is.
                SettingsLocal.Default.pageIconsDownloaded.Clear();
            }
        }


    }
}
