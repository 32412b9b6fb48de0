/*
 * Turns named navigation targets into pushes of cached pages, and keeps a string page ID and a
 * persisted page stack in step with what it shows. A call to the full TapCommandExecute pops to
 * the root unless extra says otherwise, resets the stack to home, and opens the page picked by the
 * target string. It then runs connectivity checks, which may show a no-network hint or a
 * slow-connection sheet, each throttled by a persisted counter. The back button arrives through
 * MessagingCenter and is mapped using currentPageID, so that field must match the page on screen.
 */
using MasterApp.Pages;
using MasterApp.Resources;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Multilingual;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamvvm;

namespace MasterApp
{

	public class NavigationControl
	{
		private BasePageModel pageModel = null;

		private IBasePage<MasterAppPageModel> homePage;
		/// <summary>
		/// Last page picked by the target switch. The alerts at the end of TapCommandExecute are
		/// shown on it, so targets that don't set it reuse the page from an earlier call.
		/// </summary>
		private ContentPage page;
		/// <summary>
		/// Read by the back-button handler to choose the step up; it starts at "home".
		/// </summary>
		private string currentPageID = "home";

		/// <summary>
		/// Set when the in-app web view opens through the webview/videoportal path, and read by
		/// popPage. It stays empty until then.
		/// </summary>
		private string pageBeforeWebView = "";


		public NavigationControl(BasePageModel pageModel)
		{
			this.pageModel = pageModel;

			// After construction the persisted stack exists and holds a "home" entry.
			if (SettingsLocal.Default.PageStack == null)
				SettingsLocal.Default.PageStack = new List<string>();
			if (!SettingsLocal.Default.PageStack.Contains("home"))
				SettingsLocal.Default.PageStack.Add("home");

			// The TapCommandExecute calls in this handler are not awaited, so the handler returns
			// before navigation finishes.
			MessagingCenter.Subscribe<object, string>(this, "BackButtonPressed", (sender, args) =>
			{
				// The back button maps one step up a fixed hierarchy: surveyPages goes to surveys,
				// and surveys, settings and imprint go to home. On home and unknown pages it is
				// forwarded as "PressbackButton", and a web view gets "WebViewGoBack" so it can
				// handle its own history first.
				switch (currentPageID)
				{
					case "home":
						MessagingCenter.Send<object, string>(this, "PressbackButton", "");
						break;
					case "surveys":
					case "settings":
					case "imprint":
						TapCommandExecute("home");
						break;
					case "surveyPages":
                        TapCommandExecute("surveys");
                        break;
					case "webview":
						MessagingCenter.Send<object, string>(this, "WebViewGoBack", "");
						break;
					default:
						MessagingCenter.Send<object, string>(this, "PressbackButton", "");
						break;
				}
			});
		}

		/// <summary>
		/// Pops one page without animation and leaves the persisted stack untouched. Once a web
		/// view has been opened, currentPageID returns to the ID that was current before it.
		/// </summary>
		public async Task popPage()
		{
			await pageModel.PopPageAsync(false);
			if (pageBeforeWebView != "")
				currentPageID = pageBeforeWebView;
		}

		public async Task TapCommandExecute(object s)
		{
			await TapCommandExecute(s, "", "", null);
		}

		public async Task TapCommandExecute(object s, string url, string title)
		{
			await TapCommandExecute(s, url, title, null);
		}

		/// <summary>
		/// s is matched by its ToString() text. showHeaderFooter and openNewWindow count only when
		/// they equal 1. checkTracking gates the web view targets on the tracking setting.
		/// </summary>
		public async Task TapCommandExecute (object s, string url, string title, MessagingModel extra, int install = 0, int showHeaderFooter = 0, int openNewWindow = 0, bool checkTracking = true)
		{
			IBasePage<BasePageModel> currentPage = null;
			currentPage = pageModel.GetCurrentPage();

			// Popping is skipped only when extra has a non-empty bools array whose first entry is
			// false. For example, bools = {false, true} keeps the pushed pages and opens the
			// target on top.
			if ((extra == null) || ((extra != null) && (extra.bools == null)) || ((extra != null) && ((extra.bools.Length == 0) || (extra.bools[0])))) 
                await pageModel.PopPagesToRootAsync();

            // The reset happens before every target, even one that pushes nothing or returns
            // early.
            SettingsLocal.Default.PageStack.Clear();
            SettingsLocal.Default.PageStack.Add("home");

            switch (s.ToString ())
			{
				case "home":
					// The home page model is re-initialised but not pushed.
					homePage = PageModelExtensions.GetPageFromCache<MasterAppPageModel>(pageModel);
					page = (ContentPage)homePage;
					homePage.GetPageModel().Init ();
                    SettingsLocal.Default.PageStack.Add("home");
                    currentPageID = "home";

                    break;
                case "surveys":

                    var infoplatformPage = PageModelExtensions.GetPageFromCache<SurveysPageModel>(pageModel);
                    page = (ContentPage)infoplatformPage;
                    // When the cached page is already current, nothing is pushed and neither the
                    // ID nor the stack changes.
                    if (infoplatformPage != currentPage)
                    {
                        // Push exceptions are swallowed, so the ID, stack entry and overlay
                        // message below are recorded even if the page never appeared.
                        try
                        {
                            await pageModel.PushPageAsync(infoplatformPage, v => {
                                v.Init (AppResource.Courses);
                                }, Constants.isAnimated);
						}
						catch (Exception ex)
						{}
						currentPageID = "surveys";
						SettingsLocal.Default.PageStack.Add("surveys");
						MessagingCenter.Send<object, string>(this, "rootShowOverlay", null);
                    }
					break;
                case "surveyPages":
                    var infoplatformPagePage = PageModelExtensions.GetPageFromCache<SurvPageModel>(pageModel);
                    page = (ContentPage)infoplatformPagePage;
                    if (infoplatformPagePage != currentPage)
                    {
                        try
						{
							// With text[0] "openModule", longs[0..2] are narrowed to int. An
							// AppURLModel is passed only when extraObjects[0] has exactly that
							// runtime type. Otherwise extraObjects[0] must be a SurveyModel. A
							// null extra or a short array throws here and is swallowed.
							if ((extra.text != null) && (extra.text[0] == "openModule"))
							{
								AppURLModel urlModel = null;
								if ((extra.extraObjects != null) && (extra.extraObjects.Length > 0) && (extra.extraObjects[0].GetType() == typeof(AppURLModel)))
									urlModel = (AppURLModel)(extra.extraObjects[0]);

								await pageModel.PushPageAsync(infoplatformPagePage, v => { v.Init ((int)(extra.longs[0]), (int)(extra.longs[1]), (int)(extra.longs[2]), urlModel); }, Constants.isAnimated);
							}
							else
								await pageModel.PushPageAsync(infoplatformPagePage, v => { v.Init(title, (SurveyModel)(extra.extraObjects[0]), false);  }, Constants.isAnimated);
						}
						catch (Exception ex)
						{}
						currentPageID = "surveyPages";
						SettingsLocal.Default.PageStack.Add("surveyPages");
						MessagingCenter.Send<object, string>(this, "rootShowOverlay", null);
					}
					break;
                case "settings":
                    var settingsPage = PageModelExtensions.GetPageFromCache<SettingsPageModel>(pageModel);
                    page = (ContentPage)settingsPage;
					if (settingsPage != currentPage)
					{
						try
						{
							await pageModel.PushPageAsync (settingsPage, v => { v.Init(AppResource.Settings); }, Constants.isAnimated);
						}
						catch
						{ }
						currentPageID = "settings";
						SettingsLocal.Default.PageStack.Add("settings");
					}
					break;
				case "imprint":
					{
						// The language part of the culture name picks the page, so "de-DE" gives
						// "de". Languages other than de and es fall back to the default page.
						string[] cultureParts = CrossMultilingual.Current.CurrentCultureInfo.Name.Split(new char[] { '-' });
						if (cultureParts.Length > 0)
						{
                            string locale = cultureParts[0];
							switch (locale)
							{
								case "de":
									var imprintPage_dePage = PageModelExtensions.GetPageFromCache<ImprintPage_deModel>(pageModel);
									page = (ContentPage)imprintPage_dePage;
									if (imprintPage_dePage != currentPage)
									{
										try
										{
											await pageModel.PushPageAsync(imprintPage_dePage, v => v.Init(AppResource.DataProtection), Constants.isAnimated);
										}
										catch { }
										currentPageID = "imprint";
										SettingsLocal.Default.PageStack.Add("imprint");
									}
                                    break;
							case "es":
								var imprintPage_esPage = PageModelExtensions.GetPageFromCache<ImprintPage_esModel>(pageModel);
								page = (ContentPage)imprintPage_esPage;
								if (imprintPage_esPage != currentPage)
								{
									try
									{
										await pageModel.PushPageAsync(imprintPage_esPage, v => { v.Init(AppResource.DataProtection); }, Constants.isAnimated);
                                    }
									catch { }
									currentPageID = "imprint";
									SettingsLocal.Default.PageStack.Add("imprint");
								}
                                break;

							default:
								var imprintPage_enPage = PageModelExtensions.GetPageFromCache<ImprintPageModel>(pageModel);
								page = (ContentPage)imprintPage_enPage;
								if (imprintPage_enPage != currentPage)
								{
									try
									{
										await pageModel.PushPageAsync(imprintPage_enPage, v => { v.Init(AppResource.DataProtection); }, Constants.isAnimated);
                                    }
									catch { }
									currentPageID = "imprint";
									SettingsLocal.Default.PageStack.Add("imprint");
								}
                                break;

						}
					}
					}
					break;
                case "news":
                    // News pushes without checking whether the web view is already current, and it
                    // leaves pageBeforeWebView unchanged.
                    var newsPagePage = PageModelExtensions.GetPageFromCache<WebViewPageModel>(pageModel);
                    page = (ContentPage)newsPagePage;
					try
					{
						await pageModel.PushPageAsync(newsPagePage, v => { v.Init(url: Constants.URL_News, title: "News", useWK: false); }, Constants.isAnimated);
					}
					catch
					{ }
					currentPageID = "webview";
                    SettingsLocal.Default.PageStack.Add("webview");
					break;
				case "feedback":
					var feedbackPage = PageModelExtensions.GetPageFromCache<WebViewPageModel>(pageModel);
					page = (ContentPage)feedbackPage;
					// This push has no catch, so a failure reaches the caller and the ID and stack
					// stay unchanged.
					if (feedbackPage != currentPage)
					{
						await pageModel.PushPageAsync(feedbackPage, v => { v.Init(url: Constants.URL_Feedback, title: "Ihre Meinung", useWK: false); }, Constants.isAnimated);
					}
					currentPageID = "webview";
                    SettingsLocal.Default.PageStack.Add("webview");
					break;
				case "qr":
                    DisplayHelper.showQRScanner((ContentPage)currentPage, page, this);
					break;
				case "webview":
				case "lms":
				case "videoportal":
					{
						// Returning here skips the connectivity checks below, but the pop and the
						// stack reset have already happened.
						if (!ConstantsCommon.appTrackingAllowed & checkTracking)
						{
							await ((ContentPage)currentPage).DisplayAlert(AppResource.Error, AppResource.Err_datacollection_not_allowed, AppResource.OK);
							return;
						}

						// lms and videoportal always keep the header and footer and replace url
						// and title with fixed values.
						bool removeHeaderFooter = showHeaderFooter != 1;

						switch (s.ToString())
						{
							case "lms":
								url = Constants.URL_LMS;
								title = AppResource.LMS;
								removeHeaderFooter = false;
								break;
							case "videoportal":
								url = Constants.URL_VIDEOPORTAL;
								title = AppResource.VideoPort;
								removeHeaderFooter = false;
								break;
						}

						// lms always opens in the external browser. Other web targets do so only
						// when openNewWindow is 1. This branch leaves currentPageID as it was.
						if ((s.ToString() == "lms") || (openNewWindow == 1))
						{
							url = WebService.addURLParameters(url, false, removeHeaderFooter, true);
							CrossShare.Current.OpenBrowser(url);
						}
						else
						{
							bool simpleMode = false;
							string caller = "";
							bool useWK = true;
							// A non-null extra needs at least two bools and one text entry, and it
							// turns useWK off.
							if (extra != null)
							{
								simpleMode = extra.bools[1];
								caller = extra.text[0];
								useWK = false;
							}

							// A caller of "module" may open without a connection; every other
							// caller needs one.
							if (caller != "module")
							{
								if (!Network.hasConnectivity())
								{
									await ((ContentPage)currentPage).DisplayAlert(AppResource.Network, AppResource.Err_no_internet_connection_needed, AppResource.OK);
									return;
								}
							}

							var webViewPage = PageModelExtensions.GetPageFromCache<WebViewPageModel>(pageModel);
							page = (ContentPage)webViewPage;
							if (webViewPage != currentPage)
							{
								try
								{
									await pageModel.PushPageAsync(webViewPage, v => {  v.Init(url, title, simpleMode, caller, removeHeaderFooter, useWK, checkTracking); }, Constants.isAnimated);
								}
								catch
								{ }
							}
							// currentPageID still holds the ID from before this call, which
							// popPage later restores.
							pageBeforeWebView = currentPageID;
							currentPageID = "webview";
                            SettingsLocal.Default.PageStack.Add("webview");
						}
					}
					break;
				default:
					break;
			}

			IEnumerable<ConnectionType> connectionTypes = CrossConnectivity.Current.ConnectionTypes;

			if (!Network.hasConnectivity())
			{
				if (s.ToString() != "surveyPages")
				{

					// The hint shows when the counter is 0 or past networkHintGap. With a gap of
					// 3, after OK the counter reads 1, 2, 3, 4 on later offline calls, and the
					// hint shows again on the call that finds 4.
					if ((SettingsLocal.Default.networkHintCount > Constants.networkHintGap) || (SettingsLocal.Default.networkHintCount == 0))
					{
						if (!SettingsLocal.Default.hideNetworkHintAlert)
						{
							// The accept button returns true and the hide button false. After
							// hiding, this branch only increments the counter.
							bool okPressed = await page.DisplayAlert(AppResource.Network, AppResource.Err_no_internet_for_all_funcions, AppResource.OK, AppResource.Button_Hide_Alert);
							if (okPressed)
							{
								SettingsLocal.Default.networkHintCount = 1;
								SettingsLocal.Default.hideNetworkHintAlert = false;
							}
							else
								SettingsLocal.Default.hideNetworkHintAlert = true;
						}
						else SettingsLocal.Default.networkHintCount++;
                    }
					else SettingsLocal.Default.networkHintCount++;
                }
			}
			else
			{
				if (s.ToString() != "surveyPages")
				{
					// Being online resets the hint counter, so the next offline navigation shows
					// the hint at once unless it is hidden.
					SettingsLocal.Default.networkHintCount = 0;
					// A connection with neither Wi-Fi nor Desktop is treated as possibly slow. The
					// counter resets to 1 only when the prompt is actually shown.
					if ( (!connectionTypes.Contains(ConnectionType.WiFi)) && (!connectionTypes.Contains(ConnectionType.Desktop)) )
					{
						if ((SettingsLocal.Default.networkSlowCount > Constants.slowCountGap) || (SettingsLocal.Default.networkSlowCount == 0))
						{
							if (!SettingsLocal.Default.hideNetworkSlowAlert)
							{
								// The sheet method is async void and not awaited. The counter is
								// set to 1 before the user answers, and the answer may change
								// state later.
								showSlowConnectionMessageSheet();
								SettingsLocal.Default.networkSlowCount = 1;
							}
							else SettingsLocal.Default.networkSlowCount++;
						}
						else SettingsLocal.Default.networkSlowCount++;
					}
				}
			}

			// Runs for surveyPages too. On Wi-Fi or desktop, offline mode is cleared after a
			// notice if it was on, and the slow counter resets so the next non-Wi-Fi navigation
			// prompts at once.
			if ((connectionTypes.Contains(ConnectionType.WiFi) || connectionTypes.Contains(ConnectionType.Desktop)))
			{
				if (SettingsLocal.Default.globalOfflineMode)
				{
					await page.DisplayAlert(AppResource.Network, AppResource.Info_WLAN_back, AppResource.OK);
				}
				SettingsLocal.Default.globalOfflineMode = false;
				SettingsLocal.Default.networkSlowCount = 0;
			}
		}

		/// <summary>
		/// Yes turns offline mode on. No turns it off and restarts the slow counter at 1.
		/// </summary>
		async private void showSlowConnectionMessage()
		{

			bool answer = await page.DisplayAlert(AppResource.Network, AppResource.Err_no_wlan_connection_slow, AppResource.Yes, AppResource.No);

			if (answer)
			{
				SettingsLocal.Default.globalOfflineMode = true;
			}
			else
			{
				SettingsLocal.Default.globalOfflineMode = false;
				SettingsLocal.Default.networkSlowCount = 1;
			}

		}

		/// <summary>
		/// No is the cancel button, and Yes and hide are the other buttons. Hide turns offline mode
		/// off and sets hideNetworkSlowAlert, which stops later sheets. No, or any other result,
		/// turns offline mode off and restarts the counter at 1.
		/// </summary>
		async private void showSlowConnectionMessageSheet()
		{

			String answer = await page.DisplayActionSheet(AppResource.Err_no_wlan_connection_slow, AppResource.No, null, AppResource.Yes, AppResource.Button_Hide_Alert);

			if (answer == AppResource.Yes)
			{
				SettingsLocal.Default.globalOfflineMode = true;
			} else if (answer == AppResource.Button_Hide_Alert)
			{
				SettingsLocal.Default.globalOfflineMode = false;
				SettingsLocal.Default.hideNetworkSlowAlert = true;
			}
			else
			{
				SettingsLocal.Default.globalOfflineMode = false;
				SettingsLocal.Default.networkSlowCount = 1;
			}

		}

	}
}
