/*
 * Records audio clips into the local "audio" folder and keeps one URL entry per clip in the saved
 * result chosen by the module's sid and id. The clips are shown in an ImageGridView that
 * reloadData and fillGrid rebuild after every change. A tap plays a clip, or starts or stops
 * recording on the placeholder. A long press asks the page for an action sheet over
 * MessagingCenter, and the answer returns on "DisplayActionSheetAnswer". Uploads share state in
 * fields: uploadFiles counts pending entries, continueUpload walks l_urls by actualURLIndex, and
 * uploadFile sends one file and resumes the walk when its transfer completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MasterApp
{
    public partial class RecordAudioModuleView : ContentView
    {
        /// <summary>
        /// Module description from the constructor; every load and save here uses its sid to pick
        /// the stored result and its id to pick the element inside it.
        /// </summary>
        public ModuleModel model;

        private FileHelpers fh;
        private ISMedia media;
        /// <summary>
        /// True between recordAudio and stopRecordAudio; takeAudio switches on it, so one button
        /// both starts and stops.
        /// </summary>
        private bool recording;

        /// <summary>
        /// Full path of the file to delete or upload, set by a long press from the cell's
        /// "uri_label" text or by continueUpload from the audio folder plus the entry's url.
        /// </summary>
        private string actualPath;
        /// <summary>
        /// Bare file name; a long press takes it from "file_label", and uploadFile overwrites it
        /// with the matched entry's name and treats empty as no match.
        /// </summary>
        private string actualFileName;
        /// <summary>
        /// Parallel to Shots and rebuilt together by reloadData; both always have at least one
        /// slot, the placeholder when nothing is stored.
        /// </summary>
        private string[] fileList;
        private Shot[] Shots;

        /// <summary>
        /// Entry for the clip being recorded, created by recordAudio and replaced by the entry that
        /// saveFileToResult returns.
        /// </summary>
        private URLModel actualURL;
        private double actualScreenWidth;
        /// <summary>
        /// Gates the shared action sheet answer so it is acted on only after this view's own long
        /// press.
        /// </summary>
        private bool actionSheetOpened;
        /// <summary>
        /// Loaded snapshot used by the upload chain; the transfer handler marks entries in
        /// resultElementModel and saves this same object, so changes reach the file only through
        /// these two fields.
        /// </summary>
        private ResultModel resultModel;
        private ResultElementModel resultElementModel;
        /// <summary>
        /// Position in l_urls during an upload run; it starts at -1 so the first continueUpload
        /// moves it to 0.
        /// </summary>
        private int actualURLIndex;
        /// <summary>
        /// actualUploadIndex counts started files and totalUploads the pending ones, shown together
        /// on the overlay, e.g. "2/3".
        /// </summary>
        private int actualUploadIndex;
        private int totalUploads;
        private int totalURLs;
        /// <summary>
        /// Set after a delete or a new recording; fillGrid clears it and sends
        /// "CheckPagesCompleted" once the grid holds fewer than two cells.
        /// </summary>
        private bool fromChangeFile;

        /// <summary>
        /// Only stored here; the constructor builds the view whatever its value.
        /// </summary>
        public bool uiCreated;

        /// <summary>
        /// Named controls exist only after InitializeComponent, so it runs first. An empty title or
        /// showTitle 0 collapses the title to zero height, and an empty text does the same. The
        /// grid is then filled before the handlers are wired.
        /// </summary>
        public RecordAudioModuleView(ModuleModel m, bool createUI = true)
        {
            uiCreated = createUI;

            InitializeComponent();

            fh = new FileHelpers();

            model = m;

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

        /// <summary>
        /// The button and the file icon both lead to takeAudio. The action sheet subscription is
        /// registered with this view as subscriber and stays for its lifetime.
        /// </summary>
        public void addRecognizers()
        {
            take.Clicked += takeAudio;

            TapGestureRecognizer fileTap = new TapGestureRecognizer();
            fileTap.Tapped += (s, e) =>
            {
                takeAudio(s, e);
            };
            file_icon.GestureRecognizers.Add(fileTap);


            MessagingCenter.Subscribe<object, string>(this, "DisplayActionSheetAnswer", (sender, arg) =>
            {
                if (actionSheetOpened)
                {
                    switch (arg)
                    {
                        case "Löschen":
                            // Uses the path and name the long press read from the pressed cell.
                            deleteFile(actualPath, actualFileName);
                            break;

                        case "Neue Aufnahme":
                            takeAudio();
                            break;

                        case "Hochladen":
                            // Reloads the result, because uploadFile reads the resultModel and
                            // resultElementModel fields.
                            resultModel   = fh.loadResultFromFile(model.sid);
                            resultElementModel = fh.getResultModelWithMID(model.id, resultModel?.result);

                            // With no result stored for this module there is nothing to upload.
                            if (resultElementModel == null)
                            {
                                break;
                            }

                            // A single upload counts as 1/1; uploadFile(true) finds the entry
                            // index itself from actualPath and ends with uploadComplete instead of
                            // continuing the walk.
                            actualUploadIndex = 1;
                            totalUploads = 1;
                            uploadFile(true);
                            break;

                        default:
                            break;
                    }
                }

                // Cleared after every answer, including unknown ones, so a later answer meant for
                // another sheet is ignored.
                actionSheetOpened = false;
            }, null);
        }

        /// <summary>
        /// Awaits removal from disk before removing the entry from the result, then flags the
        /// change so fillGrid can report page completion.
        /// </summary>
        public async Task deleteFile(string path, string filename)
        {
            await fh.deleteFile(path);
            await fh.removeFileFromResult(filename, "audio", model);

            fromChangeFile = true;
            reloadData();
        }

        /// <summary>
        /// Deletes the most recent recording named by actualURL. The label text, which recordAudio
        /// set to that clip's time string, is what is passed for removal from the result. Nothing
        /// happens while the label is empty.
        /// </summary>
        public async void deleteFile(object sender, EventArgs e)
        {
            string filename = actualURL?.url ?? "";
            string targetFolder = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("audio");
            string targetFile = Path.Combine(targetFolder, filename);

            if (fileName.Text != null && fileName.Text != "")
            {
                await fh.deleteFile(targetFile);
                await fh.removeFileFromResult(fileName.Text, "audio", model);

                fileName.Text = "";

                fromChangeFile = true;
                reloadData();
            }
        }

        /// <summary>
        /// Builds fileList and Shots from the saved result. A missing result, a missing element or
        /// an empty l_urls all lead to one placeholder slot. Example: an element with 3 urls gives
        /// 3 Shots, each with the audio folder plus url as path, the mp3 icon, the time as title
        /// and the uploaded flag.
        /// </summary>
        public void reloadData()
        {
            bool allEmpty = false;
            ResultModel resultModel = fh.loadResultFromFile(model.sid);
            ResultElementModel resultElementModel = null;

            if (resultModel == null)
            {
                allEmpty = true;
                resultModel = new ResultModel();
                resultElementModel = new ResultElementModel();
            }
            else
            {
                resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

                if (resultElementModel == null)
                {
                    allEmpty = true;
                    resultElementModel = new ResultElementModel();
                }
            }

            // Stays 1 in every empty case so the placeholder has a slot.
            int urlCount = 1;
            if (resultElementModel.l_urls != null && resultElementModel.l_urls.Count > 0)
            {
                urlCount = resultElementModel.l_urls.Count;
            }
            else
            {
                allEmpty = true;
            }

            fileList = new string[urlCount];
            Shots = new Shot[urlCount];

            if (allEmpty) // show placeholder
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
                var e = resultElementModel.l_urls.GetEnumerator();
                int index = 0;

                while (e.MoveNext())
                {
                    URLModel u = e.Current;

                    // Fills a missing time on the loaded entry only; reloadData saves nothing.
                    if (u.location.time == null)
                    {
                        u.location.time = "xx-xx";
                    }

                    fileList[index] = u.location.time;

                    string targetFolder = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("audio");
                    string path = Path.Combine(targetFolder, u.url);

                    Shots[index] = new Shot(path, "mp3_128.png", u.location.time, u.uploaded);

                    index++;
                }
            }

            fillGrid();
        }

        /// <summary>
        /// Searches the wrapper by type name and keeps the last match. The old grid is removed and
        /// a new one is built so the new Shots and both callbacks are wired.
        /// </summary>
        public void fillGrid()
        {
            // remove grid if it exists
            var e = wrapper.Children.GetEnumerator();
            ImageGridView imageGrid = null;

            while (e.MoveNext())
            {
                if (e.Current.ToString() == "MasterApp.ImageGridView")
                {
                    imageGrid = ((ImageGridView)e.Current);
                }
            }

            if (imageGrid != null)
            {
                wrapper.Children.Remove(imageGrid);
            }

            imageGrid = new ImageGridView();
            imageGrid.fillGrid(Shots, this.imageGridLongPressed, this.imageGridTapped); // set callbacks
            wrapper.Children.Add(imageGrid);


            // Example: after the first recording Shots has length 1, so the message is sent and
            // the flag cleared; with two or more clips the flag stays set for a later fillGrid.
            if (Shots.Length < 2 && fromChangeFile)
            {
                fromChangeFile = false;
                MessagingCenter.Send<object, string>(this, "CheckPagesCompleted", "");
            }
        }

        /// <summary>
        /// Opens the three option sheet and notes which cell was pressed; the labels are told apart
        /// by ClassId. The name is cleared first, so a cell without "file_label" leaves it empty.
        /// </summary>
        public void imageGridLongPressed(object s, MR.Gestures.LongPressEventArgs e)
        {
            actionSheetOpened = true;
            MessagingCenter.Send<object, string[]>(this, "DisplayActionSheet", new string[] { "Löschen", "Neue Aufnahme", "Hochladen" });

            StackLayout sl = (StackLayout)s;

            actualFileName = "";

            var labelEnumerator = sl.Children.GetEnumerator();
            while (labelEnumerator.MoveNext())
            {
                if (labelEnumerator.Current.ToString() == "Xamarin.Forms.Label")
                {
                    Label l = (Label)labelEnumerator.Current;
                    switch (l.ClassId)
                    {
                        case "uri_label":
                            actualPath = l.Text;
                            break;

                        case "file_label":
                            actualFileName = l.Text;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The placeholder cell, or a cell without a path, starts or stops recording. Any other
        /// cell has its entry looked up again from the saved result by the "file_label" text
        /// through getURLModelByTimeString, and that entry's url is played.
        /// </summary>
        public void imageGridTapped(object s, MR.Gestures.TapEventArgs e)
        {
            string path = "";
            string filename = "";

            StackLayout sl = (StackLayout)s;

            actualFileName = "";

            var labelEnumerator = sl.Children.GetEnumerator();
            while (labelEnumerator.MoveNext())
            {
                if (labelEnumerator.Current.ToString() == "Xamarin.Forms.Label")
                {
                    Label l = (Label)labelEnumerator.Current;
                    switch (l.ClassId)
                    {
                        case "uri_label":
                            path = l.Text;
                            break;

                        case "file_label":
                            filename = l.Text;
                            break;

                        default:
                            break;
                    }
                }
            }

            if (path != "" && path != "Platzhalter.png")
            {
                ResultModel resultModel = fh.loadResultFromFile(model.sid);
                ResultElementModel resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);
                URLModel url = fh.getURLModelByTimeString(filename, resultElementModel.l_urls);

                playSound(url.url);
            }
            else
            {
                takeAudio();
            }
        }

        public void takeAudio(object sender, EventArgs e)
        {
            takeAudio();
        }

        /// <summary>
        /// Stops a recording in progress, otherwise starts one.
        /// </summary>
        public void takeAudio()
        {
            if (recording)
            {
                stopRecordAudio();
            }
            else
            {
                recordAudio();
            }
        }

        public void stopRecord(object sender, EventArgs e)
        {
            stopRecordAudio();
        }

        /// <summary>
        /// Files are resolved against the same audio folder used for recording; the media service
        /// is fetched once and shared with recording.
        /// </summary>
        private void playSound(string filename)
        {
            string targetFolder = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("audio");
            string file = Path.Combine(targetFolder, filename);

            if (media == null)
            {
                media = DependencyService.Get<ISMedia>();
            }

            media.playSound(file);
        }

        /// <summary>
        /// Starts recording to a new file, switches the button to "Stop", shows the record image
        /// and prepares actualURL with a "dd.MM.yy - HH:mm:ss" time string that the grid and the
        /// label show.
        /// </summary>
        private void recordAudio()
        {
            if (media == null)
            {
                media = DependencyService.Get<ISMedia>();
            }

            var targetFolder = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("audio");
            // Name is "sid-id-timestamp.ext", e.g. "5-12-240131143015.mp3", with a 24 hour clock.
            string filename = String.Format("{0}-{1}-{2}.{3}", model.sid, model.id, DateTime.Now.ToString("yyMMddHHmmss"), media.getFileExtAudio());
            string filePath = Path.Combine(targetFolder, filename);

            media.initAudioRecordAsync(filePath);
            media.startRecord();

            recordImage.IsVisible = true;
            recording = true;
            take.Text = "Stop";

            actualURL = new URLModel();
            actualURL.url = filename;

            PositionModel p = new PositionModel();
            p.time = DateTime.Now.ToString("dd.MM.yy - HH:mm:ss");
            actualURL.location = p;

            fileName.Text = actualURL.location.time;
        }

        /// <summary>
        /// Stops the recorder and resets the button, then brings up an overlay carrying
        /// ConstantsCommon.GPS_Info_String while saveFileToResult stores the entry. A second
        /// DisplayOverlay message with other flags follows once it returns, and the grid is
        /// reloaded.
        /// </summary>
        private async void stopRecordAudio()
        {
            if (media != null)
            {
                media.stopRecord();

                recording = false;
                take.Text = "Aufnahme";
            }

            recordImage.IsVisible = false;

            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, false }, new string[] { ConstantsCommon.GPS_Info_String }, new long[0], new double[0]));
            actualURL = await fh.saveFileToResult(actualURL.url, "audio", model);
            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { }, new long[0], new double[0]));

            fromChangeFile = true;
            reloadData();
        }

        /// <summary>
        /// Builds the same list as reloadData without Shots and sends it as a sheet;
        /// actionSheetOpened is not set, so the subscribed handler ignores its answer.
        /// </summary>
        public void showMore(object sender, EventArgs e)
        {
            ResultModel resultModel = fh.loadResultFromFile(model.sid);
            ResultElementModel resultElementModel = fh.getResultModelWithMID(model.id, resultModel?.result);

            bool noFiles = false;
            if (resultElementModel == null)
            {
                noFiles = true;
                resultElementModel = new ResultElementModel();
            }

            int FilesCount = 1;
            if (resultElementModel.l_urls != null && resultElementModel.l_urls.Count > 0)
            {
                FilesCount = resultElementModel.l_urls.Count;
            }
            else
            {
                noFiles = true;
            }

            fileList = new string[FilesCount];

            if (noFiles)
            {
                fileList[0] = "Keine Aufnahmen vorhanden";
            }
            else
            {
                var urlEnumerator = resultElementModel.l_urls.GetEnumerator();
                int index = 0;

                while (urlEnumerator.MoveNext())
                {
                    URLModel u = urlEnumerator.Current;

                    fileList[index] = u.location.time ?? "xx-xx";
                    index++;
                }
            }

            MessagingCenter.Send<object, string[]>(this, "DisplayActionSheet", fileList);
        }

        /// <summary>
        /// Counts entries not yet uploaded and primes the run state without starting it. It returns
        /// 0 when there is no result, a negative id, no element, an empty l_urls, or a null first
        /// entry. Example: 3 entries with 1 uploaded give totalURLs 3 and a return of 2.
        /// </summary>
        public int getNumUploadFiles()
        {
            resultModel = fh.loadResultFromFile(model.sid);

            if (resultModel == null || resultModel.result == null || model.id < 0)
            {
                return 0;
            }

            resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

            if (resultElementModel != null && resultElementModel.l_urls != null && resultElementModel.l_urls.ToArray().Length != 0 && resultElementModel.l_urls[0] != null)
            {
                actualURLIndex = -1;
                actualUploadIndex = 0;

                var e = resultElementModel.l_urls.GetEnumerator();

                int count = 0;
                totalURLs = resultElementModel.l_urls.ToArray().Length;

                while (e.MoveNext())
                {
                    URLModel url = e.Current;

                    if (url.uploaded == false)
                    {
                        count++;
                    }
                }

                totalUploads = count;
                return totalUploads;
            }

            return 0;
        }

        /// <summary>
        /// Same counting as getNumUploadFiles; starts the chain when anything is pending, otherwise
        /// shows an alert.
        /// </summary>
        public void uploadFiles(object sender, EventArgs e)
        {
            resultModel = fh.loadResultFromFile(model.sid);

            if (resultModel == null || resultModel.result == null || model.id < 0)
            {
                return;
            }

            resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

            if (resultElementModel != null && resultElementModel.l_urls != null && resultElementModel.l_urls.ToArray().Length != 0 && resultElementModel.l_urls[0] != null)
            {
                actualURLIndex = -1;
                actualUploadIndex = 0;

                var urlEnumerator = resultElementModel.l_urls.GetEnumerator();
                int count = 0;
                totalURLs = resultElementModel.l_urls.ToArray().Length;

                while (urlEnumerator.MoveNext())
                {
                    URLModel url = urlEnumerator.Current;

                    if (url.uploaded == false)
                    {
                        count++;
                    }
                }

                totalUploads = count;

                if (count > 0)
                {
                    continueUpload();
                }
                else
                {
                    MessagingCenter.Send<object, string[]>(this, "DisplayAlert", new string[] { "Upload", "Es sind bereits alle Daten hochgeladen.", "OK" });
                }
            }
        }


        // recursively upload all audio files
        private void continueUpload()
        {
            // Example with [uploaded, pending, pending]: index 0 recurses past, index 1 is
            // uploaded as 1/2, then index 2 as 2/2, and index 3 reaches uploadComplete. A null
            // entry also ends the run.
            actualURLIndex++;

            if (totalURLs > actualURLIndex && resultElementModel.l_urls[actualURLIndex] != null)
            {
                if (resultElementModel.l_urls[actualURLIndex].uploaded)
                {
                    continueUpload();
                }
                else
                {
                    actualUploadIndex++;
                    actualPath = DependencyService.Get<ISpecific>().GetLocalDirectoryPath("audio") + "/" + resultElementModel.l_urls[actualURLIndex].url;
                    uploadFile(false);
                }
            }
            else
            {
                uploadComplete();
            }
        }

        /// <summary>
        /// True once the element has at least one entry, uploaded or not.
        /// </summary>
        public bool isCompleted()
        {
            ResultModel tempModel = fh.loadResultFromFile(model.sid);

            if (tempModel == null)
            {
                return false;
            }

            ResultElementModel tempElmModel = fh.getResultModelWithMID(model.id, tempModel.result);

            if (tempElmModel != null && tempElmModel.l_urls != null && tempElmModel.l_urls.ToArray().Length != 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Matches the file name of actualPath against each entry's url. gotIndex ends at the last
        /// index even without a match, so the match is judged by actualFileName being set. Without
        /// a match a batch moves on and a single upload stops.
        /// </summary>
        private async Task uploadFile(bool single)
        {
            int gotIndex = -1;
            string tempFile;

            actualFileName = "";
            foreach (URLModel url in resultElementModel.l_urls)
            {
                gotIndex++;

                tempFile = Path.GetFileName(actualPath);

                if (url.url.ToString() == tempFile)
                {
                    actualFileName = tempFile;

                    break;
                }
            }

            if (gotIndex == -1 || actualFileName == null || actualFileName == "")
            {
                if (!single)
                {
                    continueUpload();
                }
                return;
            }

            // Points at the matched entry so the completion handler marks the right one and
            // continueUpload resumes after it.
            actualURLIndex = gotIndex;

            RestService rs = new RestService();
            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, true }, new string[] { actualUploadIndex.ToString() + "/" + totalUploads.ToString() }, new long[0], new double[0]));
            // The server returns the target path and final URL for this file; with no answer
            // nothing is uploaded, the overlay is taken down and the run goes on as after an
            // upload, the entry staying not uploaded.
            FileModel file = await rs.getUploadImagePath(resultModel.id, actualFileName);

            if (file != null)
            {
                // Subscribed per file and removed inside the handler, so each transfer completes
                // once and the next file subscribes anew.
                MessagingCenter.Subscribe<INetwork>(this, "FileTransferComplete", (sender) =>
                {
                    resultElementModel.l_urls[actualURLIndex].web_url = file.url;
                    resultElementModel.l_urls[actualURLIndex].uploaded = true;

                    fh.saveResultToFile(resultModel, model.sid);

                    MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { }, new long[0], new double[0]));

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

                MessagingCenter.Subscribe<INetwork, long[]>(this, "FileTransferProgress", (sender, args) =>
                {
                    MessagingCenter.Send<object, long[]>(this, "FileTransferProgressOverlay", args);
                });
                
                // The upload is started without waiting; progress and completion arrive through
                // the messages subscribed above.
                Network n = new Network(Constants.FTP_SSL);
                n.uploadFileAsync(actualPath, file.path);
            }
            else
            {
                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { }, new long[0], new double[0]));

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
        /// Refreshes the grid to show upload states, then posts messages for the result upload and
        /// for the global upload to go on.
        /// </summary>
        private void uploadComplete()
        {
            reloadData();
            MessagingCenter.Send<object, string>(this, "UploadResultToServer", "");
            MessagingCenter.Send<object, MessagingModel>(this, "ContinueGlobalUpload", null);
        }
    }
}
