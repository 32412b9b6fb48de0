/*
 * Shows one video module: it records or picks videos, adds them to the stored result for the
 * module's sid and id, lists them in a grid and uploads the ones not yet sent. reloadData reads
 * the result file and builds Shots, or a single placeholder, and fillGrid swaps in a fresh
 * ImageGridView. A long press stores the pressed item's path and name in fields and asks for an
 * app-wide action sheet; the answer comes back through MessagingCenter and acts on those fields.
 * An upload run is a chain across callbacks: uploadFiles counts pending entries, continueUpload
 * advances actualURLIndex, and uploadFile sends one file and resumes the chain when
 * "FileTransferComplete" arrives. The result, entry and index fields carry the run's state between
 * these callbacks.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Xamvvm;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PCLStorage;

namespace MasterApp
{
	public partial class TakeVideoModuleView : ContentView
	{
		/// <summary>
		/// Its sid selects the result file and its id selects this module's entry inside it.
		/// </summary>
		ModuleModel model;
		FileHelpers fh;
		String actualPath;
		String actualFileName;
		/// <summary>
		/// Both arrays are rebuilt by reloadData with the same length, at least one.
		/// </summary>
		String[] fileList;
		Shot[] Shots;

		URLModel actualURL = null;

		double actualScreenWidth = 0;

		/// <summary>
		/// Set by the long press so that only the view that opened the shared action sheet reacts
		/// to its answer; cleared once the answer is handled.
		/// </summary>
		bool actionSheetOpened = false;

		ResultModel resultModel = null;
		ResultElementModel resultElementModel = null;
		/// <summary>
		/// Position in l_urls during an upload run; it is reset to -1 so the first continueUpload
		/// moves it to 0.
		/// </summary>
		int actualURLIndex = 0;
		/// <summary>
		/// Running count shown in the overlay as "actualUploadIndex/totalUploads", e.g. "2/3".
		/// </summary>
		int actualUploadIndex = 0;
		int totalUploads = 0;
		int totalURLs = 0;

		/// <summary>
		/// Set after a video is added or deleted so fillGrid sends CheckPagesCompleted once, then
		/// cleared.
		/// </summary>
		bool fromChangeFile = false;

		public bool uiCreated = false;

		public TakeVideoModuleView(ModuleModel m, bool createUI=true)
		{
			// Only stored; the constructor builds the UI either way.
			uiCreated = createUI;

			InitializeComponent();

			fh = new FileHelpers();
			model = m;

			// Empty parts are hidden by giving them zero height.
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

			reloadData();
			
			addRecognizers();
		}
			
		public void addRecognizers()
		{
			var file_iconTap = new TapGestureRecognizer();
			file_iconTap.Tapped += (s, e) =>
			{
				TakeVideoXam();
			};
			file_icon.GestureRecognizers.Add(file_iconTap);

			// The cases must match the labels sent in imageGridLongPressed character for
			// character, or the answer is ignored.
			MessagingCenter.Subscribe<object, string>(this, "DisplayActionSheetAnswer", async (sender, arg) => {

				if (actionSheetOpened)
				{
					switch (arg)
					{
						case "Löschen":
							deleteFile(actualPath, actualFileName);
							break;
						case "Neue Aufnahme":
							await Task.Delay(500);
							TakeVideoXam();
							break;
						case "Hochladen":
							resultModel = fh.loadResultFromFile(model.sid);
							resultElementModel = fh.getResultModelWithMID(model.id, resultModel?.result);
							// With no result stored for this module there is nothing to upload.
							if (resultElementModel == null)
							{
								break;
							}

							// A single upload shows "1/1" and uses actualPath captured by the long
							// press; passing true makes it finish with uploadComplete instead of
							// moving on.
							actualUploadIndex = 1;
							totalUploads = 1;
							uploadFile(true);
							break;
					}

					actionSheetOpened = false;
				}
			});
		}

		public void takePicture(object sender, EventArgs e)
		{
			TakeVideoXam();
		}

		/// <summary>
		/// Deletes the file on disk, removes the entry named filename from the result, then redraws
		/// the grid.
		/// </summary>
		public async Task deleteFile(string path, string filename)
		{
			await fh.deleteFile(path);
			await fh.removeFileFromResult(filename, "video", model);

			fromChangeFile = true;
			reloadData();
		}

		public async void deleteFile(object sender, EventArgs e)
		{
			// Works on actualURL, the entry saved by the last recording in this view, located in
			// the local videos directory.
			string file = actualURL?.url ?? "";

			string dir_path = DependencyService.Get<ISpecific>().GetLocalDirectoryVideos();

			string videoPath = System.IO.Path.Combine(dir_path, file);

			// Nothing is deleted unless the fileName label has text; that text is what
			// removeFileFromResult receives.
			if (fileName.Text != null && fileName.Text != "")
			{
				await fh.deleteFile(videoPath);
				await fh.removeFileFromResult(fileName.Text, "video", model);
				fileName.Text = "";
			}

			fromChangeFile = true;
			reloadData();
		}

		public void reloadData()
		{
			// Placeholders are used when there is no result file, no entry for this module or an
			// entry without urls; the grid then shows one placeholder shot. An entry with 3 urls
			// gives three shots.
			bool placeholders = false;
			ResultModel tmpResultModel = fh.loadResultFromFile(model.sid);
			ResultElementModel tmpResultElementModel = null;
			if (tmpResultModel == null)
			{
				placeholders = true;
				tmpResultModel = new ResultModel();
				tmpResultElementModel = new ResultElementModel();
			}
			else
			{
				tmpResultElementModel = fh.getResultModelWithMID(model.id, tmpResultModel.result);
				if (tmpResultElementModel == null)
				{
					placeholders = true;
					tmpResultElementModel = new ResultElementModel();
				}

			}

			int anzahl = 1;
			if(tmpResultElementModel.l_urls != null && tmpResultElementModel.l_urls.Count > 0)
			{

				anzahl = tmpResultElementModel.l_urls.Count;
			}
			else
			{
				placeholders = true;
			}


			fileList = new string[anzahl];

			Shots = new Shot[anzahl];
			if (placeholders)
			{
				fileList[0] = "Keine Aufnahmen vorhanden";
				Shot s = new Shot();
				s.Title = "";
				s.Source = "Platzhalter.png";
				s.Path = "Platzhalter.png";
				Shots[0] = s;
			}
			else
			{
				IEnumerator  urlEnumerator = tmpResultElementModel.l_urls.GetEnumerator();
				int counter = 0;
				while (urlEnumerator.MoveNext())
				{
					URLModel m = (URLModel)urlEnumerator.Current;
					// A missing time is set to "xx-xx" on the loaded model in memory only.
					if (m.location.time == null)
					{
						m.location.time = "xx-xx";
					}

					fileList[counter] = m.location.time;

					string dir_path = DependencyService.Get<ISpecific>().GetLocalDirectoryVideos();
					// Built the same way as actualPath in continueUpload, so grid paths and upload
					// paths agree.
					string videoPath = dir_path + "/" + m.url;
					Shots[counter] = new Shot(videoPath, "mp4_128.png", m.location.time, m.uploaded);
					counter++;
				}
			}

			fillGrid();
		}

		public void fillGrid()
		{
			// Shows the overlay; fillGrid itself never hides it.
			MessagingCenter.Send<object, bool[]>(this, "DisplayOverlay", new[] { true, false });

			// The old grid is found by its type name; if there were several, only the last one
			// found is removed.
			IEnumerator childEnumerator = wrapper.Children.GetEnumerator();
			ImageGridView ig = null;
			while (childEnumerator.MoveNext())
			{
				if (childEnumerator.Current.ToString() == "MasterApp.ImageGridView")
				{
					ig = (ImageGridView)childEnumerator.Current;
				}
			}
			if (ig != null)
			{
				wrapper.Children.Remove(ig);
			}

			ImageGridView imageGrid = new ImageGridView();
			imageGrid.fillGrid(Shots, imageGridLongPressed, imageGridTapped);
			wrapper.Children.Add(imageGrid);
			// With fewer than two shots the page state may have changed between empty and
			// non-empty, so completion is rechecked after a change.
			if(Shots.Length < 2)
			{
				if (fromChangeFile == true)
				{
					fromChangeFile = false;
					MessagingCenter.Send<object, string>(this, "CheckPagesCompleted", "");
				}
			}

		}

		public void imageGridLongPressed(System.Object s, MR.Gestures.LongPressEventArgs e)
		{

			// The flag is set before the sheet is requested so the answer is accepted.
			actionSheetOpened = true;
			MessagingCenter.Send<object, String[]>(this, "DisplayActionSheet", new String[] { "Löschen", "Neue Aufnahme", "Hochladen" });


			// Reads the pressed item's labels into actualPath and actualFileName for the action
			// chosen later.
			StackLayout tmplayout = (StackLayout)s;

			actualFileName = "";
		    foreach (View v in tmplayout.Children)
			{
				if (v.ToString() == "Xamarin.Forms.Label")
				{
					Label l = (Label)v;
					switch (l.ClassId)
					{
						case "uri_label":
							actualPath = l.Text;
							break;

						case "file_label":
							actualFileName = l.Text;
							break;
					}
				}
			}

		}

		public void imageGridTapped(System.Object s, MR.Gestures.TapEventArgs e)
		{
			string file = "";

			StackLayout tmplayout = (StackLayout)s;

			actualFileName = "";
			foreach (View v in tmplayout.Children)
			{
				if (v.ToString() == "Xamarin.Forms.Label")
				{
					Label l = (Label)v;
					switch (l.ClassId)
					{
						case "uri_label":
							file = l.Text;
							break;

						case "file_label":
							break;
					}
				}
			}


			// A real file opens in the viewer; the placeholder or an empty path opens the camera.
			if (file != "" && file != "Platzhalter.png")
			{
				DependencyService.Get<IDocumentViewer>().ShowDocumentFile(file, MIME_TYPES.VIDEO);
			}
			else
			{
				TakeVideoXam();
			}
		}



		/// <summary>
		/// Returns early when recording is unsupported or cancelled. The name is
		/// sid-id-yyMMddHHmmss, so each module's recordings differ by time to the second.
		/// </summary>
		async Task TakeVideoXam()
		{
			await CrossMedia.Current.Initialize();

			if (!CrossMedia.Current.IsTakeVideoSupported)
			{
				return;
			}


			var file = await CrossMedia.Current.TakeVideoAsync(new Plugin.Media.Abstractions.StoreVideoOptions
			{
				Directory = "videos",
				Name = String.Format("{0}-{1}-{2}", model.sid, model.id, DateTime.Now.ToString("yyMMddHHmmss")),
				SaveToAlbum = true,
				Quality = VideoQuality.High,
			});

	
			if (file == null)
			{
				return;
			}

			if (file != null)
			{
				string filename = System.IO.Path.GetFileName(file.Path);

				string new_path = "";

				if (Xamarin.Forms.Device.OS == TargetPlatform.Android)
				{
					new_path = DependencyService.Get<ISpecific>().GetLocalDirectoryVideos() + "/" + filename;
				}

				// The overlay with GPS info stays up while saveFileToResult runs and is hidden
				// afterwards; the label then shows the location time of the saved entry.
				MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new[] { true, false }, new[] { ConstantsCommon.GPS_Info_String }));
				actualURL = await fh.saveFileToResult(filename, "video", model);
				MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new[] { false, true }));

				fileName.Text = actualURL.location.time;
			}

			fromChangeFile = true;
			reloadData();

		}

		/// <summary>
		/// The picked file is moved into the videos folder under a sid-id-time name plus ".mp4",
		/// replacing a file of the same name, and then added to the result.
		/// </summary>
		async Task PickVideoXam()
		{
			await CrossMedia.Current.Initialize();

			if (!CrossMedia.Current.IsPickVideoSupported)
			{
				return;
			}

			var file = await CrossMedia.Current.PickVideoAsync();

			if (file == null)
			{
				return;
			}

			string new_filename = String.Format("{0}-{1}-{2}", model.sid, model.id, DateTime.Now.ToString("yyMMddHHmmss"));

			IFile l_file = await FileSystem.Current.GetFileFromPathAsync(file.Path);
			String targetDir = DependencyService.Get<ISpecific>().GetLocalDirectoryPath();
			IFolder rootFolder = await FileSystem.Current.GetFolderFromPathAsync(targetDir);
			IFolder videosFolder = await rootFolder.CreateFolderAsync("videos", CreationCollisionOption.OpenIfExists);
			String new_path = String.Format("{0}/{1}.mp4", videosFolder.Path, new_filename);
			await l_file.MoveAsync(new_path, PCLStorage.NameCollisionOption.ReplaceExisting);

			if (file != null)
			{
				MessagingCenter.Send<object, bool[]>(this, "DisplayOverlay", new[] { true, false });

				actualURL = await fh.saveFileToResult(new_filename + ".mp4", "video", model);

				MessagingCenter.Send<object, bool[]>(this, "DisplayOverlay", new[] { false, false });
			}

			fromChangeFile = true;
			reloadData();
		}

		/// <summary>
		/// Counts entries whose uploaded flag is false, e.g. 3 urls with one uploaded gives 2; it
		/// also resets the run indexes and loads resultModel and resultElementModel as uploadFiles
		/// does.
		/// </summary>
		public int getNumUploadFiles()
		{
			resultModel = fh.loadResultFromFile(model.sid);
			if (resultModel == null || resultModel.result == null || model.id < 0)
			{
				return 0;
			}

			resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

			if (resultElementModel != null && resultElementModel.l_urls != null && resultElementModel.l_urls.ToArray().Length > 0 && resultElementModel.l_urls[0] != null)
			{
				actualURLIndex = -1;
				actualUploadIndex = 0;
				IEnumerator urlEnumerator = resultElementModel.l_urls.GetEnumerator();
				int counter = 0;
				totalURLs = resultElementModel.l_urls.ToArray().Length; 
				while (urlEnumerator.MoveNext())
				{
					URLModel m = (URLModel)urlEnumerator.Current;
					if (!m.uploaded)
					{
						counter = counter + 1;
					}
				}
				totalUploads = counter;

				return totalUploads;
			}
			return 0;
		}

		/// <summary>
		/// Counts pending entries, then starts the chain or reports that everything is already
		/// uploaded.
		/// </summary>
		public void uploadFiles(object sender, EventArgs e)
		{
			resultModel = fh.loadResultFromFile(model.sid);
			if (resultModel == null || resultModel.result == null || model.id < 0)
			{
				return;
			}
		    resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

			if (resultElementModel != null && resultElementModel.l_urls != null && resultElementModel.l_urls.ToArray().Length > 0 && resultElementModel.l_urls[0] != null)
			{
		        actualURLIndex = -1;
		        actualUploadIndex = 0;
			    IEnumerator urlEnumerator = resultElementModel.l_urls.GetEnumerator();

    			int counter = 0;
    			totalURLs = resultElementModel.l_urls.ToArray().Length;
    			while (urlEnumerator.MoveNext())
    			{
    				URLModel m = (URLModel)urlEnumerator.Current;
    				if (!m.uploaded)
    				{
    					counter = counter + 1;
    				}
    			}
    			totalUploads = counter;

    			if (totalUploads > 0)
    			{
    				continueUpload();

    			}
    			else
    			{
    				MessagingCenter.Send<object, string[]>(this, "DisplayAlert", new string[] { "Upload", "Es sind bereits alle Daten hochgeladen.", "OK" });
    			}
			}
		}


		/// <summary>
		/// Recursive step: entries already uploaded are skipped by calling itself again; the run
		/// ends at the end of the list or at the first null entry. For [uploaded, not, not] index 0
		/// is skipped and index 1 is sent as "1/2".
		/// </summary>
		private void continueUpload()
		{
		    // Alle Dateien durch, dann abbrechen
			actualURLIndex = actualURLIndex + 1;
			if (totalURLs > actualURLIndex && resultElementModel.l_urls[actualURLIndex] != null)
			{
				if (resultElementModel.l_urls[actualURLIndex].uploaded == true)
				{
					 continueUpload();
				}
				else
				{
					actualUploadIndex = actualUploadIndex + 1;

					actualPath = DependencyService.Get<ISpecific>().GetLocalDirectoryVideos() + "/" + resultElementModel.l_urls[actualURLIndex].url;
					uploadFile(false);
				}

			}
			else
			{
				uploadComplete();
			}
		}

		async Task uploadFile(bool single)
		{
			int resultindex = -1;
		    // Finds the l_urls position whose url matches the file name of actualPath. That
		    // position becomes actualURLIndex, so the completion handler flags the entry that was
		    // really sent. With no match actualFileName stays empty.
		    actualFileName = "";
		    foreach (URLModel u in resultElementModel.l_urls)
		    {
		        resultindex = resultindex + 1;
		        String filename = System.IO.Path.GetFileName(actualPath);
		        if (u.url.ToString() == filename)
		        {
		            actualFileName = filename;
		            break;
		        }
		    }
			// resultindex stays -1 only for an empty list; when nothing matches it ends on the
			// last index, so the empty name is what marks a miss.
			if (resultindex == -1 || actualFileName == null || actualFileName == "")
			{
				if (!single)
				{
					continueUpload();
				}
				return;
			}

			// Set from the match so the completion handler flags the entry that was really sent.
			actualURLIndex = resultindex;

			RestService _rs = new RestService();

			MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new[] { true, true }, new[] { actualUploadIndex.ToString() + "/" + totalUploads.ToString() }));

			FileModel file = await _rs.getUploadImagePath(resultModel.id, actualFileName);
			if (file != null)
			{
				// Subscribed before the transfer starts; the handler removes both subscriptions,
				// so each file gets fresh handlers bound to its own FileModel.
				Xamarin.Forms.MessagingCenter.Subscribe<INetwork>(this, "FileTransferComplete", (sender) => {

					resultElementModel.l_urls[actualURLIndex].web_url = file.url;
					resultElementModel.l_urls[actualURLIndex].uploaded = true;

					// The result file is saved after each file, so finished uploads stay recorded
					// if the run stops partway.
					fh.saveResultToFile(resultModel, model.sid);

					MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new[] { false, true }));

					MessagingCenter.Unsubscribe<INetwork>(this, "FileTransferComplete");
					MessagingCenter.Unsubscribe<INetwork, long[]>(this, "FileTransferProgress");
					if (!single)
					{
						continueUpload();
					}
					else
					{
						uploadComplete();
					}
				});

				Xamarin.Forms.MessagingCenter.Subscribe<INetwork, long[]>(this, "FileTransferProgress", (sender, args) => {
					MessagingCenter.Send<object, long[]>(this, "FileTransferProgressOverlay", args);
				});

				// uploadFileAsync is not awaited; the outcome arrives only through the subscribed
				// messages.
				Network Ftp = new Network(Constants.FTP_SSL);
				Ftp.uploadFileAsync(actualPath, file.path);
			}
			else
			{
				// No upload path (e.g. offline): the entry stays not uploaded and the run goes on.
				MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new[] { false, true }));
				if (!single)
				{
					continueUpload();
				}
				else
				{
					uploadComplete();
				}
			}
		}

		/// <summary>
		/// Redraws the grid with the new uploaded state, then tells the app to upload the result
		/// itself and carry on with the global upload.
		/// </summary>
		private void uploadComplete()
		{
			reloadData();
			MessagingCenter.Send<object, string>(this, "UploadResultToServer", "");
			MessagingCenter.Send<object, MessagingModel>(this, "ContinueGlobalUpload", null);
		}

		/// <summary>
		/// True as soon as the entry has any url, whether uploaded or not.
		/// </summary>
		public bool isCompleted() {
			ResultModel tmpResultModel = fh.loadResultFromFile(model.sid);
			if (tmpResultModel == null)
			{
				return false;
			}

			ResultElementModel tmpResultElementModel = fh.getResultModelWithMID(model.id, tmpResultModel.result);

			if (tmpResultElementModel != null && tmpResultElementModel.l_urls != null && tmpResultElementModel.l_urls.ToArray().Length > 0)
			{
				return true;
			}

			return false;
		}
	}
}
