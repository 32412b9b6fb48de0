/*
 * Shows one downloadable file module and handles viewing, downloading, deleting, printing and
 * sharing that file. The constructor works out the local path, file name and MIME type, checks
 * whether the file is on disk and whether its size matches, and loads the module's stored props
 * (viewed flag and update timestamp) from a per-survey props file. It then sets up the icons,
 * texts and status image. A tap opens the file with a viewer chosen by slug and MIME type, or
 * starts a download when the file is not ready. A long press asks for an action sheet over
 * MessagingCenter, and the chosen option comes back on "DisplayActionSheetAnswer". Downloads
 * subscribe to network transfer messages for completion, progress and abort, then save the new
 * props and refresh the view. loadProps must run before moduleProps is read, and saveProps writes
 * the whole survey dictionary back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using MasterApp.@static;
using MasterApp.@static.Models;
using Newtonsoft.Json;
using PCLStorage;
using MasterApp.Resources;
using SkiaSharp;
using Telerik.XamarinForms.Input;
using Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Plugin.Share;
using Plugin.Multilingual;

namespace MasterApp
{
	public partial class ShowFileModuleView : ContentView
	{
		/// <summary>
		/// Assigned only when the first element has a non-empty url; otherwise the constructor
		/// returns before any field but uiCreated is set.
		/// </summary>
		public ModuleModel model;
		private FileHelpers fh;
		private Dictionary<int, ModuleProps> surveyProps;
		private ModuleProps moduleProps;
		/// <summary>
		/// Decides whether the file is treated as ready, which controls tap behaviour and the extra
		/// long-press options; exists is only the raw disk check.
		/// </summary>
		private bool fileExists;
		/// <summary>
		/// When false, the constructor stops after the path and size checks, so the completion
		/// handler checks this flag before touching statusImage or progressbar.
		/// </summary>
		public bool uiCreated;
		private string mimetype;
		/// <summary>
		/// Set by a long press and cleared by any answer, so an action sheet answer only reaches
		/// the view that opened the sheet.
		/// </summary>
		private bool actionSheetOpened;
		/// <summary>
		/// True when the server copy is newer than the stored timestamp; while set, a tap does not
		/// mark the file as viewed. A completed download clears it.
		/// </summary>
		private bool newUpdate;
		/// <summary>
		/// setFileSizeMatch only ever sets this to true; nothing in this class resets it to false.
		/// </summary>
		public bool sizeMatch;
		public bool exists;
		public bool external;
		private NavigationControl nc;
		private Network network;
		private bool abortDownload;
		
		public ShowFileModuleView(ModuleModel m, bool createUI = true)
		{
            uiCreated = createUI;
            if (m == null || m.elements == null || m.elements.Count == 0 || m.elements[0].url == null || m.elements[0].url == "")
            {

                return;
            }

            nc = SettingsLocal.Default.NavigationControl;

            fh = new FileHelpers();

            model = m;

            fileExists = false;
            mimetype = "*/*";

            // localUrl must be set before the file name and MIME type are derived, and exists must
            // be set before setFileSizeMatch, which reads it.
            var path = fh.getLocalFilePath(model, "files");
            model.elements[0].localUrl = path;
			model.elements[0].filename = fh.getOriginalFileName(model);
			mimetype = fh.getMimeType(model.elements[0].filename);
            exists = fh.exists(path);
            setFileSizeMatch(path);

            // Without UI, only the path, name, MIME type, existence and size flags are computed;
            // props are not loaded.
            if (!createUI)
                return;



			loadProps();
			InitializeComponent ();
            // The file counts as ready if it was viewed before, or if it is on disk and either its
            // size matches or the server update time is newer than the stored one. Example: exists
            // true, sizeMatch false, updated 200 and updatedTimestamp 100 gives true.
            if (moduleProps.viewed || (exists && (sizeMatch || (exists && model.elements[0].updated > moduleProps.updatedTimestamp))))
			{
				fileExists = true;
			}

			if(fileExists)
			{
                model.elements[0].loaded = true;
				statusImage.Source = "downloaded.png";
				progressbar.IsVisible = false;
			}

			// An empty or hidden title collapses the label to zero height instead of hiding it.
			if (model.title == "" || model.showTitle == 0)
				moduleTitle.HeightRequest = 0;
			else
				moduleTitle.Text = model.title;
			if (model.text == "")
				moduleText.HeightRequest = 0;
			else
				moduleText.Text = model.text;

            if(model.elements == null || model.elements[0] == null || model.elements[0].url==null || model.elements[0].url=="")
            {
				
                return;
            }


			// Unknown MIME types keep the default png icon, and ZIP archives get the xml icon.
			var icon = "png_128.png";
			switch (mimetype)
			{
				case MIME_TYPES.IMAGE_JPG:
					icon = "png_128.png";
					break;
				case MIME_TYPES.PDF:
					icon = "pdf_128.png";
					break;
				case MIME_TYPES.VIDEO:
					icon = "mp4_128.png";
					break;
				case MIME_TYPES.WORD:
					icon = "doc_128.png";
					break;
				case MIME_TYPES.EXCEL:
					icon = "xls_128.png";
					break;
				case MIME_TYPES.ZIP:
					icon = "xml_128.png";
					break;

			}

            file_icon.Source = icon;

            // The preview is shown only when its file name maps to the JPG MIME type.
            if (model.extra.preview_image != null && fh.getMimeType(model.extra.preview_image) == MIME_TYPES.IMAGE_JPG)
            {
                image.Source = model.extra.preview_image;
                image.IsVisible = true;
            }

            if(model.extra.media_meta!=null)
            {
                
                metaText.Text = model.extra.media_meta;
            } else
            {
                metaText.IsVisible = false;
            }

            // The status image is chosen in order: downloaded (set above), then read if viewed,
            // then update, which overrides both when the server copy is newer.
            if (moduleProps.viewed && exists)
				statusImage.Source = "read.png";

			if (model.elements[0].updated > moduleProps.updatedTimestamp && exists)
			{
				newUpdate = true;
				statusImage.Source = "update.png";
                // With update_kind 0 the outdated local file is removed at once. deleteFile is not
                // awaited and sets the not-downloaded status, so the next tap downloads the new
                // version.
                if(model.extra.update_kind==0)
                {
                    deleteFile();
                }
			}
			
            addRecognizers();
        }

        public void addRecognizers()
        {


            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => {
                fileTapped(s,null);
            };
            // A tap opens the file or downloads it, and a long press builds the options for the
            // action sheet.
            moduleFile.Tapped += fileTapped;
            moduleFile.LongPressing += (imageGridLongPressed);

            // register for DisplayActionSheetAnswer messaging center
            MessagingCenter.Subscribe<object, string>(this, "DisplayActionSheetAnswer", (sender, arg) => {


                // Every instance subscribes to the same message, so only the instance whose flag
                // is set reacts. Answers are compared with the localized button texts.
                if (actionSheetOpened)
                {
                    if (arg == AppResource.Delete)
                    {

                        deleteFile();

                    }
                    else if (arg == AppResource.Reload)
                    {

                        downloadFile(model, false);

                    }
                    else if (arg == AppResource.Print)
                    {
                        printFile();

                    }
                    else if(arg==AppResource.Share)
                    {
                        sendMail();
                    }
                    else if(arg != null && arg.StartsWith("[DEBUG] Externer Browser"))
                    {
                        // fileTapped contains no await and reads external synchronously, so
                        // resetting the flag right after the call is enough.
                        external = true;
                        fileTapped(null,null);
                        external = false;
                    }
                }

                actionSheetOpened = false;
            });


        }
        
        


        public async void sendMail()
        {
            var path = model.elements[0].localUrl;
            // On Android the file is first copied to external storage, and the copy's path is the
            // one shared.
            if (Device.RuntimePlatform == Device.Android)
            {
                path = DependencyService.Get<ISpecific>().copyFileToExternalStorage(model.elements[0].localUrl,fh.getFileName(model));
            }    
            // iPad uses the platform document viewer's share; every other case uses the
            // Xamarin.Essentials share sheet.
            if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IDocumentViewer>().ShowShare(model.title, "", path);
            }
            else
            {

                ShareFileRequest sfr = new ShareFileRequest();
		        sfr.Title = model.title;
		        sfr.File = new ShareFile(path);
                await Share.RequestAsync(sfr);
            }
		}

        public void printFile()
        {
            
            // Only iOS prints natively; elsewhere the file is opened as on a tap, which for PDFs
            // passes the allowPrinting flag to the viewer.
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IDocumentViewer>().PrintFile(model.elements[0].localUrl);
            }
            else 
            {
                fileTapped(null,null);
            }
            
        }

        /// <summary>
        /// Returns false if any step throws, leaving the flags and UI as they were.
        /// updatedTimestamp is kept, so later update checks still use the last download time.
        /// </summary>
        public async Task<bool> deleteFile()
        {


            string path = model.elements[0].localUrl;

            try
            {

                await fh.deleteFile(path);

                // HTML zip modules also delete the unzipped folder html/<module id> created after
                // download.
                if(model.slug=="send_htmlzip")
                {
                    var htmlPath = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("html");
                    var htmlFolder = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(htmlPath);
                    if((await htmlFolder.CheckExistsAsync(model.id.ToString())==ExistenceCheckResult.FolderExists))
                    {
                        var unzippedFolder =  await htmlFolder.GetFolderAsync(model.id.ToString());
                        await unzippedFolder.DeleteAsync();
                    }
                }

                statusImage.Source = "n_downloaded.png";
                exists = false;
                fileExists = false;
                model.elements[0].loaded = false;
                progressbar.IsVisible = true;
                progressbar.Progress = 0;
                // Props are reloaded before viewed is cleared, so the save works on the current
                // file contents.
                loadProps();
                moduleProps.viewed = false;
                saveProps();

             }
            catch (Exception ex)
            {
                
                return false;
            }


            return true;
        }


        public async void fileTapped(object s, MR.Gestures.TapEventArgs e)
        {
            if (fileExists)
            {
                // The first open marks the file as read, except while a newer server version is
                // pending.
                if (!moduleProps.viewed && !newUpdate)
                {
                    // mark file as viewed
                    loadProps();
                    moduleProps.viewed = true;
                    statusImage.Source = "read.png";
                    saveProps();
                }

                if (model.slug == "send_htmlzip")
                {
                    string path = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("html");
                    path = path + "/" + model.id.ToString();
                    path = path + "/index.html";
                    if (!path.StartsWith("file://", StringComparison.CurrentCultureIgnoreCase))
                        path = "file://" + path;

                    if (external == true)
                    {

                        CrossShare.Current.OpenBrowser(model.extra.html_url);
                    }
                    else
                        nc.TapCommandExecute("webview", path, model.title, new MessagingModel { bools = new bool[] { false, true }, text = new string[] { "module" } });
                }
                else
                {
                    if (mimetype == MIME_TYPES.PDF)
                    {
                        MessagingModel mm = new MessagingModel();
                        mm.text = new string[] { model.elements[0].localUrl };
                        bool allowPrinting = false;
                        // transfer_kind 1 or 12 allows printing; imageGridLongPressed uses 2 or 12
                        // for sharing, so 12 allows both.
                        if (model.extra.transfer_kind == 1 || model.extra.transfer_kind == 12)
                            allowPrinting = true;
                        mm.bools = new bool[] { allowPrinting };
                        MessagingCenter.Send<object, MessagingModel>(this, "OpenPDF", mm);
                    }
                    else
                    {

                        if (mimetype == MIME_TYPES.IMAGE_JPG && Device.RuntimePlatform == Device.Android)
                        { 

                            var plainPath = "file://" + model.elements[0].localUrl;


                            nc.TapCommandExecute("webview", plainPath, model.title, new MessagingModel { bools = new bool[] { false, true }, text = new string[] { "module" } });

                        } 
                        else
                        {
                            IDocumentViewer dv = DependencyService.Get<IDocumentViewer>();
                            dv.ShowDocumentFile(model.elements[0].localUrl, fh.getMimeType(model.elements[0].filename));
                        }
                    }
                }
            }
            else
            {
                // A file that is not ready is downloaded on tap, without the multi-download flag.
                if (!string.IsNullOrEmpty(model.elements[0].url))
                {
                    downloadFile(model, false);
                }
            }
            
        }


        public void imageGridLongPressed(object s, MR.Gestures.LongPressEventArgs e)
		{
			actionSheetOpened = true;

			// Delete and Reload are always offered. The other options need the file to be ready
			// and the slug and transfer_kind to allow them.
			List<string> optionalButtons = new List<string> { AppResource.Delete, AppResource.Reload };

			bool allowPrint=false;
			bool allowShare=false;
			switch(model.slug)
			{
				case "send_pdf":
					allowShare = true;
					allowPrint = true;
					break;
				// Images can be printed only on iOS.
				case "send_image":
					allowShare = true;
					if (Device.RuntimePlatform == Device.iOS)
						allowPrint = true;
					break;
				case "send_video":
					allowShare = true;
					break;

			}
			if(fileExists)
			{
				if(allowPrint)
				{
				if (model.extra.transfer_kind == 1 || model.extra.transfer_kind == 12)
				{
					
						// On iOS any printable type except video and ZIP gets Print; on other
						// platforms only PDFs do.
						if (Device.RuntimePlatform == Device.iOS && mimetype != MIME_TYPES.VIDEO && mimetype != MIME_TYPES.ZIP)
						{
						optionalButtons.Add(AppResource.Print);
						}
						else if (mimetype == MIME_TYPES.PDF)
						{
							optionalButtons.Add(AppResource.Print);
						}
					}
					
				}

				if(allowShare)
				{
				if (model.extra.transfer_kind == 2 || model.extra.transfer_kind == 12)
				{
						optionalButtons.Add(AppResource.Share);
				}
                    }
                if (SettingsLocal.Default.adminMode && (model.slug== "send_htmlzip"))
                {
                    optionalButtons.Add("[DEBUG] Externer Browser: " + model.id.ToString());

                }

            }
			MessagingCenter.Send<object, string[]>(this, "DisplayActionSheet", optionalButtons.ToArray());



		}




		public async void loadImage()
		{
			try
			{
				string path = fh.getLocalFilePath(model, "files");

				// A zero-byte download is removed and fetched again. Any exception here is
				// swallowed.
				if (DependencyService.Get<ISpecific>().filesize(path) == 0) // file has zero bytes, delete it for a new download
				{
					await fh.deleteFile(path);
					downloadFile(model, false);
				}
			}
			catch (Exception ex)
			{
				
			}
		}


		/// <summary>
		/// Shortcut that downloads this view's own model with the overlay shown.
		/// </summary>
		public async Task downloadFile(bool multi,string displayText="")
		{
			
			await downloadFile(model, multi, true,displayText);

		}

		/// <summary>
		/// Steps in order: connectivity and offline check, optional login test, subscriptions to
		/// transfer messages, overlay, then the transfer. Subscribing before the transfer starts
		/// means no completion or progress message is missed. The completion handler updates
		/// this.model, not m.
		/// </summary>
		public async Task downloadFile(ModuleModel m, bool multi, bool displayOverlay = true,string displayText="")
        {
            abortDownload = false;



            if (Network.hasConnectivity() == false || SettingsLocal.Default.globalOfflineMode == true)
            {
                string[] buttonArray = new string[] { AppResource.Network, AppResource.Err_no_connection_files_cannot_load, AppResource.OK };
                MessagingCenter.Send<object, string[]>(this, "DisplayAlert", buttonArray);
                return;
            }

            

            // The device login test runs only for single downloads, and demo models are exempt
            // from it.
            if (Constants.useLoginTest == true && multi == false)
            {
                RestService rs = new RestService();
                if (await rs.TestDifferentDeviceIDs() == true && model.isDemoModel == false)
                {
                    string[] buttonArray = new string[] { AppResource.Logged_in_other,null, AppResource.OK };
                    MessagingCenter.Send<object, string[]>(this, "DisplayAlert", buttonArray);
                    return;
                }
            }

            MessagingCenter.Subscribe<INetwork>(this, "FileTransferComplete", async (sender) =>
            {
                fileExists = true;
                model.elements[0].loaded = true;
                exists = true;
                // Seconds since the Unix epoch, stored as updatedTimestamp and compared in the
                // constructor with elements[0].updated.
                int time = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                loadProps();
                moduleProps.updatedTimestamp = time;
                moduleProps.viewed = false;
                newUpdate = false;
                saveProps();


				
				// Unsubscribes first, so later transfer messages no longer reach this view.
				unsubscribeFromDownloadMessaging();

				if (displayOverlay)
				{
					MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { "1/1" }, new long[] { }, new double[] { }));
				}

				// ZIP downloads are unpacked into html/<module id>, which fileTapped and
				// deleteFile rely on.
				if (mimetype == MIME_TYPES.ZIP)
				{
					var path = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("html");
					
					if (displayOverlay)
					{
						MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, false }, new string[] { AppResource.Unzip }, new long[] { }, new double[] { }));
					}
					

					await fh.UnCompressFile(model.elements[0].localUrl, path, model.id.ToString());

                    if (displayOverlay)
                    {
                        MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, false },new string[] {}, new long[] { }, new double[] { }));
                    }
				}






				if (!multi) // restore main network if download is not part of multidownload.
                    fh.getNetwork().disconnect();




				// The file size is checked again after the transfer.
				string path_after_transfer = fh.getLocalFilePath(model, "files");
				setFileSizeMatch(path_after_transfer);
				if (uiCreated)
				{
					statusImage.Source = "downloaded.png";
					progressbar.IsVisible = false;
					// For images, loadImage catches a zero-byte result and starts a new download.
					if (mimetype == MIME_TYPES.IMAGE_JPG)
					{
						loadImage();
					}
				}
			});

			MessagingCenter.Subscribe<INetwork, long[]>(this, "FileTransferProgress", (sender, args) =>
			{
				// args[1] is a percentage; for example 45 becomes 0.45 for the progress bar. The
				// same args are forwarded for the overlay.
				var progress = ((double)args[1]) / 100;

				if(progressbar!=null)
				{
				progressbar.Progress = progress;
				}
				MessagingCenter.Send<object, long[]>(this, "FileTransferProgressOverlay", args); // forward to module viewer for overlay createion

			});

			MessagingCenter.Subscribe<object,string>(this, "abortDonwload", (sender,arg) =>
			{
				AbortDownload();
			});


			if (displayOverlay)
			{
				// The overlay shows "1/1" unless the caller passes its own text, for example a
				// batch position.
				string overlayText = "1/1";
				if (displayText != "")
					overlayText = displayText;
				MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, true, true }, new string[] { overlayText }, new long[] { }, new double[] { }));
			}
			// An abort message that arrives while the login test is awaited sets abortDownload,
			// and then the transfer is skipped.
			if (!abortDownload)
            await fh.getNetwork().downloadFile(m,false);

		}


		private async Task<string> CopyFolderToLocalStorage(string path)
		{

			// The module id names the target folder in shared storage.
			return await fh.copyFolderToShared(path, model.id.ToString() ?? "");
		}

		/// <summary>
		/// Each Unsubscribe uses the same sender and argument types as its Subscribe call, which
		/// MessagingCenter needs to match the subscription.
		/// </summary>
		public void unsubscribeFromDownloadMessaging()
		{
			MessagingCenter.Unsubscribe<INetwork>(this, "FileTransferComplete");
			MessagingCenter.Unsubscribe<INetwork, long[]>(this, "FileTransferProgress");
			MessagingCenter.Unsubscribe<object,string>(this,"abortDonwload");

		}

		public void AbortDownload()
		{
			abortDownload = true;
			// The transfer is stopped and the connection closed only when a network exists and is
			// connected. The progress reset and unsubscribing happen in every case.
			if(SettingsLocal.Default.Network!=null)
            {
				if(SettingsLocal.Default.Network.isConnected())
                {
					fh.getNetwork().abortTransfer();
					fh.getNetwork().disconnect();
				}
            }
			if (progressbar != null)
				progressbar.Progress = 0.0;
			unsubscribeFromDownloadMessaging();
		}

        /// <summary>
        /// Props are stored per survey as a dictionary keyed by module id. A missing entry gets the
        /// defaults (timestamp 0, not viewed) and is written to the file at once.
        /// </summary>
        public void loadProps()
        {
            surveyProps = fh.LoadModulePropsFromFile(model.sid);

            if (!surveyProps.ContainsKey(model.id))
            {
                ModuleProps defaultProps = new ModuleProps { updatedTimestamp = 0, viewed = false};
                surveyProps.Add(model.id, defaultProps);
                fh.SaveModulePropsToFile(surveyProps, model.sid);
                fh.LoadModulePropsFromFile(model.sid);
                surveyProps.TryGetValue(model.id, out moduleProps);
            }
            else
            {
                surveyProps.TryGetValue(model.id, out moduleProps);
            }
        }

        public void saveProps()
        {
            fh.SaveModulePropsToFile(surveyProps, model.sid);
        }


        /// <summary>
        /// Compares the expected size from the model with the size on disk, allowing for rounding.
        /// A model size of 0 counts as a match. Example: expected 2048 and on disk 2048 gives true,
        /// but on disk 0 with expected 2048 leaves sizeMatch unchanged.
        /// </summary>
        public void setFileSizeMatch(string path)
        {
            long filesize = model.elements[0].filesize;
            double filesizeOnDevice = 0;
            if (exists)
            {
                filesizeOnDevice = DependencyService.Get<ISpecific>().filesize(path);
            }

            if ((filesizeOnDevice > 0 && Math.Abs(filesizeOnDevice - filesize) < 1) || filesize==0) // file size match (avoid mismatch by rounding)
            {
                sizeMatch = true;
            }
        }
    }
}
