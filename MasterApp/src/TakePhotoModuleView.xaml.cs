/*
 * Shows one photo-taking module: the photo entries stored for this module are loaded from the
 * result file keyed by model.sid and drawn as a grid, with a placeholder tile when there are none.
 * Taking, picking or deleting a photo writes the result file and then calls reloadData, which
 * rebuilds Shots and lets fillGrid swap in a fresh ImageGridView. A long press opens a shared
 * action sheet through MessagingCenter, and the answer comes back as a message that deletes,
 * retakes or uploads the pressed photo. Uploads run as a chain over the module's url list, driven
 * by the shared index fields and by file transfer messages. The chain ends by asking the page to
 * push the result and continue a global upload.
 */
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using MR.Gestures;
using Newtonsoft.Json;
using PCLStorage;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamvvm;
using StackLayout = Xamarin.Forms.StackLayout;
using Label = Xamarin.Forms.Label;
using static MasterApp.Pages.ViewModels.CameraPage;

namespace MasterApp
{
    public partial class TakePhotoModuleView : ContentView
    {
        public ModuleModel model;
        FileHelpers fh;
        bool imageSet;
        string[] fileList;
        /// <summary>
        /// Path of the photo being acted on. It is set from the pressed tile's uri_label, by
        /// continueUpload as the pictures directory plus the entry url, or to a bare file name by
        /// PickPhotoXam. uploadFile matches only its file name part.
        /// </summary>
        string actualPath;
        /// <summary>
        /// File name of the photo being acted on; when it is empty, no entry was matched and
        /// uploadFile stops.
        /// </summary>
        string actualFileName;
        /// <summary>
        /// Entry returned for the most recently saved photo; deleteFile(object, EventArgs) builds
        /// its path from this entry's url.
        /// </summary>
        URLModel actualURL;
        /// <summary>
        /// Tiles for the grid; after reloadData it always holds at least one element.
        /// </summary>
        Shot[] Shots;
        double actualScreenWidth;
        /// <summary>
        /// The action sheet answer goes to every subscribed view, so only the view whose long press
        /// set this flag acts on it; the flag is cleared after any answer.
        /// </summary>
        bool actionSheetOpened = false; //Fix for quick create double actionsheets

        /// <summary>
        /// The loaded result and this module's entry used by the upload chain. The completion
        /// handler writes to resultElementModel and saves resultModel, so both must come from the
        /// same load.
        /// </summary>
        ResultModel resultModel;
        ResultElementModel resultElementModel;

        /// <summary>
        /// Position in l_urls of the entry being uploaded. It is -1 before a chain starts because
        /// continueUpload increments before reading.
        /// </summary>
        int actualURLIndex = 0;
        /// <summary>
        /// The n and the total in the "n/total" overlay text; only entries not yet uploaded are
        /// counted.
        /// </summary>
        int actualUploadIndex = 0;
        int totalUploads = 0;
        /// <summary>
        /// Length of l_urls when the chain starts; continueUpload finishes once the index reaches
        /// it.
        /// </summary>
        int totalURLs = 0;
        /// <summary>
        /// Set after a file is added or removed, so that fillGrid sends CheckPagesCompleted once;
        /// grid rebuilds caused by resizing do not send it.
        /// </summary>
        bool fromChangeFile = false; //prevent OnAppering Create BUG
        public bool uiCreated = false; //is done to prevent multiple UICreateCall

        /// <summary>
        /// Application.Current.MainPage must exist here, since its width is read as the baseline
        /// for OnSizeChanged. The grid is built from stored results before gesture and message
        /// handlers are attached.
        /// </summary>
        public TakePhotoModuleView(ModuleModel m, bool createUI = true)
        {            
            uiCreated = createUI;
            InitializeComponent();
            fh = new FileHelpers();
            model = m;
            actualPath = "";
           
            // An empty title or a showTitle of 0 collapses the label to zero height rather than
            // removing it.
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
            actualScreenWidth = Application.Current.MainPage.Width; 

            reloadData();

            addRecognizers();
        }

        public void addRecognizers()
        {
            this.SizeChanged += OnSizeChanged;

            var file_iconTap = new TapGestureRecognizer();
            file_iconTap.Tapped += (s, e) => {
                TakePhotoXam();             
            };
            file_icon.GestureRecognizers.Add(file_iconTap);
   
            // Answers are matched against the exact option texts sent in imageGridLongPressed; any
            // other answer, such as a cancel, only clears the flag.
            MessagingCenter.Subscribe<object, string>(this, "DisplayActionSheetAnswer", async (sender, arg) => {
                if (actionSheetOpened)
                {
                    switch (arg)
                    {
                        case "Löschen":
                            // Uses the path and name read from the long-pressed tile; the call is
                            // not awaited, so the handler goes on before the delete finishes.
                            deleteFile(actualPath, actualFileName);
                            break;
                        case "Neue Aufnahme":
                            await Task.Delay(500);
                            TakePhotoXam();
                            break;
                        case "Hochladen":
                            // Loads fresh state for a one-file upload; actualPath still holds the
                            // pressed tile's path, which uploadFile resolves to an entry.
                            resultModel = fh.loadResultFromFile(model.sid);
                            resultElementModel = fh.getResultModelWithMID(model.id, resultModel?.result);
                            // With no result stored for this module there is nothing to upload.
                            if (resultElementModel == null)
                            {
                                break;
                            }
                            // Progress shows 1/1, and single=true makes uploadFile finish with
                            // uploadComplete instead of going on with the chain.
                            actualUploadIndex = 1;
                            totalUploads = 1;
                            uploadFile(true);
                            break;
                    }
                }
                actionSheetOpened = false;
            });
        }

        /// <summary>
        /// Event handler form of TakePhotoXam; the sender and args are ignored.
        /// </summary>
        public void takePicture(object sender, EventArgs e)
        {
            TakePhotoXam();
        }

        /// <summary>
        /// Deletes the picture at path and removes the "photo" entry named filename from the
        /// module's stored result. It then rebuilds the grid with fromChangeFile set, so the
        /// completion check runs.
        /// </summary>
        public async Task deleteFile(string path, string filename)
        {
            await fh.deleteFile(path);
            await fh.removeFileFromResult(filename, "photo", model);
            fromChangeFile = true;
            reloadData();         
          
        }

        /// <summary>
        /// Deletes the photo last saved through actualURL, found by its url under the pictures
        /// directory. The fileName label text is passed as the name to remove, and nothing happens
        /// while that label is empty. The label is cleared afterwards.
        /// </summary>
        public async void deleteFile(object sender, EventArgs e)
        {
            string file = this.actualURL?.url ?? "";
            var specific = DependencyService.Get<ISpecific>();
            string dirPath = specific.GetLocalDirectoryPictures();

            string path = Path.Combine(dirPath, file);
           
            if (fileName.Text != null && fileName.Text != "")
            {
                await fh.deleteFile(path);
                await fh.removeFileFromResult(fileName.Text, "photo", model);
                fileName.Text = "";
                fromChangeFile = true;           
                reloadData();
            }
        }

        /// <summary>
        /// Rebuilds fileList and Shots from the stored result. A missing result file, a missing
        /// module entry or an empty url list each yield one placeholder tile. Otherwise there is
        /// one tile per entry; for example, three urls give arrays of length three.
        /// </summary>
        public void reloadData()
        {
            bool empty = false;

            var result = fh.loadResultFromFile(model.sid);

            ResultElementModel moduleResult = null;

            if (result == null)
            {
                empty = true;
                result = new ResultModel(); //To prevent NullPointerExceptions
                moduleResult = new ResultElementModel();
            }
            else
            {
                moduleResult = fh.getResultModelWithMID(this.model.id, result.result);

                if (moduleResult == null)
                {
                    empty = true;
                    moduleResult = new ResultElementModel();
                }
            }

            // Starts at 1 so the arrays can always hold the placeholder.
            int fileCount = 1;

            if (moduleResult.l_urls != null && moduleResult.l_urls.Count > 0)
            {
                fileCount = moduleResult.l_urls.Count;
            }
            else
            {
                empty = true;
            }

            fileList = new string[fileCount];
            Shots = new Shot[fileCount];

            if (empty)
            {
                fileList[0] = "Keine Aufnahmen vorhanden";
                Shot shot = new Shot();
                shot.Title = "";
                shot.Source = "Platzhalter.png";
                shot.Path = "Platzhalter.png";
                Shots[0] = shot;
            }
            else
            {
                var enumerator = moduleResult.l_urls.GetEnumerator();
                var i = 0;
                while (enumerator.MoveNext())
                {
                    var f = enumerator.Current;
                    // Entries without a time get "xx-xx", written into the loaded entry itself, so
                    // the tile label is never null.
                    if(f.location.time == null)
                    {
                        f.location.time = "xx-xx";
                    }
                    fileList[i] = f.location.time;

                    var specific = DependencyService.Get<ISpecific>();
                    // The tile path is the pictures directory joined with the stored url, and it
                    // is passed as both the first and the second Shot argument.
                    string localPath = specific.GetLocalDirectoryPictures() + "/" + f.url;
                    Shots[i] = new Shot(localPath, localPath, f.location.time, f.uploaded);
                    i++;
                }
            }
            
            this.fillGrid();
        }

        /// <summary>
        /// Replaces the current ImageGridView in wrapper with a new one built from Shots and wired
        /// to the long-press and tap handlers. Children are matched by their ToString text; if
        /// several match, only the last one found is removed.
        /// </summary>
        public void fillGrid()
        {
            var enumerator = wrapper.Children.GetEnumerator();

            ImageGridView rem=null;
            while (enumerator.MoveNext())
            {               
                if (enumerator.Current.ToString() == "MasterApp.ImageGridView")
                {
                    rem = (ImageGridView)enumerator.Current;
                }
            }
            if (rem!=null)
            {
                wrapper.Children.Remove(rem);
            }

            ImageGridView theImageGridView = new ImageGridView();
            theImageGridView.fillGrid(Shots, imageGridLongPressed, imageGridTapped);

            wrapper.Children.Add(theImageGridView);

            // Fewer than two tiles means the module now has either no photo or exactly one. A
            // change here can therefore switch what isCompleted returns. The flag is cleared so
            // the message is sent once per change.
            if (Shots.Length < 2 && fromChangeFile)
            {
                fromChangeFile = false;
                MessagingCenter.Send<object, string>(this, "CheckPagesCompleted", "");
            }
        }

        /// <summary>
        /// Asks the page to show the three options, then reads the pressed tile's uri_label and
        /// file_label into actualPath and actualFileName for the answer handler in addRecognizers.
        /// If the tile has no file_label, the name stays empty.
        /// </summary>
        public void imageGridLongPressed(object s, LongPressEventArgs e)
        {
            this.actionSheetOpened = true;
            MessagingCenter.Send<object, string[]>(this, "DisplayActionSheet", new string[] { "Löschen", "Neue Aufnahme", "Hochladen" });

            var theStack = (StackLayout)s;
            actualFileName = "";

            var childEnumerator = theStack.Children.GetEnumerator();
            while (childEnumerator.MoveNext())
            {
                if( childEnumerator.Current.ToString() == "Xamarin.Forms.Label")
                {
                    var theLabel = (Label)childEnumerator.Current;
                    switch (theLabel.ClassId)
                    {
                        case "uri_label":
                            actualPath = theLabel.Text;
                            break;
                        case "file_label":
                            actualFileName = theLabel.Text;
                            break;
                    }                   
                }
            }
        }

        /// <summary>
        /// Opens the tapped tile's image in the document viewer as a JPEG, or starts the camera
        /// when the tile shows the placeholder. If the tile holds no CachedImage, nothing happens;
        /// if it holds several, the last one found is used.
        /// </summary>
        public void imageGridTapped(object s, TapEventArgs e)
        {           
            var theStack = (StackLayout)s;

            var childEnumerator = theStack.Children.GetEnumerator();
            CachedImage theImage = null;
            while (childEnumerator.MoveNext())
            {
                if (childEnumerator.Current.ToString() == "FFImageLoading.Forms.CachedImage")
                {
                    theImage = (CachedImage)childEnumerator.Current;
                }
            }
               
            if(theImage == null)
            {
                return;
            }

            FileImageSource uri = theImage.Source as FileImageSource;

            // The string conversion gives the file name the source was created from, so the
            // placeholder is recognised by its name.
            if ((string)uri != "Platzhalter.png")
            {
                DependencyService.Get<IDocumentViewer>().ShowDocumentFile(uri, MIME_TYPES.IMAGE_JPG);
            }
            else
            {
                TakePhotoXam();
            }
        }

        /// <summary>
        /// Takes a photo with the Media plugin and records it in the module result. It returns
        /// without any change when the camera is unsupported or the user cancels and the file is
        /// null.
        /// </summary>
        async Task TakePhotoXam()
        {           
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }

            // The name joins survey id, module id and a 24-hour "HH" timestamp.
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "photos", 
                Name = String.Format("{0}-{1}-{2}",model.sid, model.id,DateTime.Now.ToString("yyMMddHHmmss")),
                SaveToAlbum = true,
                CompressionQuality = 80,
                PhotoSize = PhotoSize.Large
            });

            if (file == null)
            {
                return;
            }

            var imageSource = ImageSource.FromStream(() => file.GetStream());            
            imageSet = true;

            var s_filename = Path.GetFileName(file.Path);

            var path = "";
            if (Device.OS == TargetPlatform.Android)
            {
                path = DependencyService.Get<ISpecific>().GetLocalDirectoryPictures() + "/" + s_filename;
            }

            // An overlay with the GPS info text is shown before saveFileToResult runs; once the
            // save returns, a second message with the first flag false is sent.
            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, false }, new string[] { ConstantsCommon.GPS_Info_String }, new long[0], new double[0]));
            // The returned entry is kept for deleteFile(object, EventArgs), and its location time
            // is shown in the fileName label.
            actualURL = await fh.saveFileToResult(s_filename, "photo", model);
            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { }, new long[0], new double[0])); 
            fileName.Text = actualURL.location.time;
            fromChangeFile = true;
            reloadData();
        }

        /// <summary>
        /// Picks a gallery photo and moves it into the photos folder under the local directory path
        /// as sid-id-timestamp.jpg, replacing any file with the same name. The photo is then
        /// recorded in the same way as in TakePhotoXam. Because the file is moved, it no longer
        /// exists at its old path.
        /// </summary>
        async Task PickPhotoXam()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return;
            }

            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 80, PhotoSize = PhotoSize.Large });

            if (file == null)
            {
                return;
            }

            var new_filename = String.Format("{0}-{1}-{2}", model.sid, model.id, DateTime.Now.ToString("yyMMddHHmmss"));
            IFile l_file = await FileSystem.Current.GetFileFromPathAsync(file.Path);

            var path = DependencyService.Get<ISpecific>().GetLocalDirectoryPath();

            var localFolder = await FileSystem.Current.GetFolderFromPathAsync(path);
            var dataFolder = await localFolder.CreateFolderAsync("photos", CreationCollisionOption.OpenIfExists);
            var newFilePath = string.Format("{0}/{1}.jpg", dataFolder.Path, new_filename);

            await l_file.MoveAsync(newFilePath, NameCollisionOption.ReplaceExisting);

            var imageSource = ImageSource.FromFile(newFilePath);
            imageSet = true;

            // Here actualPath holds only the file name, which is what saveFileToResult records.
            actualPath = new_filename + ".jpg";
            MessagingCenter.Send<object, bool[]>(this, "DisplayOverlay", new bool[] { true, false });
            actualURL = await fh.saveFileToResult(actualPath, "photo", model);
            MessagingCenter.Send<object, bool[]>(this, "DisplayOverlay", new bool[2]);
            fromChangeFile = true;
            reloadData();
        }

        /// <summary>
        /// Sets up the same upload cursor as uploadFiles and returns how many entries are not yet
        /// uploaded, without uploading anything. For example, four entries with one uploaded give
        /// 3. It returns 0 when there is no result, the module id is negative, or the list is
        /// missing, empty or starts with null.
        /// </summary>
        public int getNumUploadFiles()
        {
            resultModel = fh.loadResultFromFile(model.sid);

            if (resultModel == null || resultModel.result == null || model.id < 0)
            {
                return 0;
            }

            resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

            if (resultElementModel != null)
            {
                if (resultElementModel.l_urls != null)
                {
                    if (resultElementModel.l_urls.ToArray().Length > 0)
                    {
                        if (resultElementModel.l_urls[0] != null)
                        {
                            // Set to -1 because continueUpload increments before reading, so the
                            // first entry checked is index 0.
                            actualURLIndex = -1;

                            actualUploadIndex = 0;
                            var enumerator = resultElementModel.l_urls.GetEnumerator();
                            int u_counter = 0;
                            totalURLs = resultElementModel.l_urls.ToArray().Length;
                            while (enumerator.MoveNext())
                            {
                                URLModel f = enumerator.Current;
                                if (!f.uploaded)
                                {
                                    u_counter++;
                                }
                            }

                            totalUploads = u_counter;
                            return totalUploads;
                        }
                    }
                }
            }
            return 0;
        }
               
        /// <summary>
        /// Starts the upload chain for every entry not yet uploaded, or shows an alert that all
        /// data is already uploaded when none remain. A missing result, a negative module id or an
        /// empty list end it silently.
        /// </summary>
        public void uploadFiles(object sender, EventArgs e)
        {
            resultModel = fh.loadResultFromFile(model.sid);

            if (resultModel == null || resultModel.result == null || model.id < 0)
            {
                return;
            }

            resultElementModel = fh.getResultModelWithMID(model.id, resultModel.result);

            if (resultElementModel != null)
            {
                if (resultElementModel.l_urls != null)
                {
                    if (resultElementModel.l_urls.ToArray().Length > 0)
                    {
                        if (resultElementModel.l_urls[0] != null)
                        {
                            actualURLIndex = -1;
                        
                            actualUploadIndex = 0;
                            var enumerator = resultElementModel.l_urls.GetEnumerator();
                            int u_counter = 0;
                            totalURLs = resultElementModel.l_urls.ToArray().Length;
                            while (enumerator.MoveNext())
                            {
                                URLModel f = enumerator.Current;
                                if (!f.uploaded)
                                {
                                    u_counter++;
                                }
                            }

                            totalUploads = u_counter;
                            if (u_counter > 0)
                            {
                                continueUpload(); //Last is trigger for global uploadpage
                            }
                            else
                            {
                                MessagingCenter.Send<object, string[]>(this, "DisplayAlert", new string[] { "Upload", "Es sind bereits alle Daten hochgeladen.", "OK" });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the next entry. Uploaded entries are skipped by recursion, and the next pending
        /// one gets its full local path and is uploaded. Past the end, or at a null entry, the
        /// chain finishes with uploadComplete. Example with entries [uploaded, pending, pending]:
        /// index 0 is skipped, 1 goes up as 1/2, 2 as 2/2, then index 3 reaches totalURLs.
        /// </summary>
        private void continueUpload()
        {
            actualURLIndex++;
            if (totalURLs > actualURLIndex && resultElementModel.l_urls[actualURLIndex] != null)
            {
                if (resultElementModel.l_urls[actualURLIndex].uploaded)
                {
                    continueUpload();
                    return;
                }
                else
                {
                    actualUploadIndex++;

                    var specific = DependencyService.Get<ISpecific>();
                    actualPath = specific.GetLocalDirectoryPictures() + "/" + resultElementModel.l_urls[actualURLIndex].url;

                    uploadFile();
                }
            }
            else
            {
                uploadComplete();
            }            
        }

        /// <summary>
        /// Uploads the entry whose url equals the file name of actualPath: it asks RestService for
        /// a target under resultModel.id, starts the FTP upload, and waits for
        /// FileTransferComplete. With single set, a finished or skipped transfer ends with
        /// uploadComplete and an unmatched name just returns. Without it, each path goes on with
        /// continueUpload.
        /// </summary>
        private async Task uploadFile(bool single=false)
        {
            var index = -1;
            // The entry index is found by matching the file name of actualPath against each url;
            // if none matches, index ends at the last entry and actualFileName stays empty.
            actualFileName = "";
            foreach(URLModel u in resultElementModel.l_urls)
            {
                index++;
                var filename = Path.GetFileName(actualPath);
                if(u.url.ToString() == filename)
                {
                    actualFileName = filename;
                    break;
                }
            }

            if (index == -1 || actualFileName == null || actualFileName == "")
            {
                if (!single)
                {
                    continueUpload();
                }
                return;
            }
            // The matched position replaces the cursor, so the completion handler updates that
            // entry.
            this.actualURLIndex = index;

            RestService rs = new RestService();
            // The overlay shows progress text as actualUploadIndex/totalUploads, for example
            // "2/3".
            MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { true, true }, new string[] { actualUploadIndex + "/" + totalUploads }, new long[0], new double[0]));

            // If the server gives no upload path nothing is subscribed: the overlay is taken down
            // and the chain goes on as after an upload, the entry staying not uploaded.
            FileModel file = await rs.getUploadImagePath(resultModel.id, actualFileName);

            if (file != null)
            {
                // On completion the entry gets the server url and the uploaded flag, and the whole
                // result is saved. Both handlers are removed before the next step, because the
                // next upload subscribes again under the same subscriber and message names.
                MessagingCenter.Subscribe<INetwork>(this, "FileTransferComplete", (sender) => {                   
                    resultElementModel.l_urls[actualURLIndex].web_url = file.url;
                    resultElementModel.l_urls[actualURLIndex].uploaded = true;
                    fh.saveResultToFile(resultModel, model.sid);

                    MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { }, new long[0], new double[0]));
                    MessagingCenter.Unsubscribe<INetwork>(this, "FileTransferComplete");
                    MessagingCenter.Unsubscribe<INetwork, long[]>(this, "FileTransferProgress");

                    if(single)
                    {
                        uploadComplete();
                    }
                    else
                    {
                        continueUpload();
                    }
                });
                MessagingCenter.Subscribe<INetwork, long[]>(this, "FileTransferProgress", (sender, args) =>
                {
                    double fileprogress = (double)args[1] / 100;
                    long[] new_args = new long[4];

                    // Transfer progress is passed on to the overlay unchanged.
                    MessagingCenter.Send<object, long[]>(this, "FileTransferProgressOverlay", args);
                });

               

                Network n = new Network(Constants.FTP_SSL);
                // Not awaited; the chain continues only from the FileTransferComplete message.
                n.uploadFileAsync(this.actualPath, file.path);
            }
            else
            {
                MessagingCenter.Send<object, MessagingModel>(this, "DisplayOverlay", new MessagingModel(new bool[] { false, true }, new string[] { }, new long[0], new double[0]));

                if(single)
                {
                    uploadComplete();
                }
                else
                {
                    continueUpload();
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid so the uploaded state shows, then asks for the result to be sent to
        /// the server and for the global upload to go on. ContinueGlobalUpload carries a null
        /// payload.
        /// </summary>
        private void uploadComplete()
        {
            reloadData();
            MessagingCenter.Send<object, string>(this, "UploadResultToServer", "");
            MessagingCenter.Send<object, MessagingModel>(this, "ContinueGlobalUpload", null);
        }

        /// <summary>
        /// Returns true when the stored result has an entry for this module with at least one url;
        /// whether those files were uploaded is not checked.
        /// </summary>
        public bool isCompleted()
        {
            var result = fh.loadResultFromFile(model.sid);

            if (result == null)
            {              
                return false;
            }

            var moduleResult = fh.getResultModelWithMID(model.id, result.result);

            if (moduleResult == null)
            {                
                return false;
            }
      
            if (moduleResult.l_urls == null)
            {
                return false;
            }
            if (moduleResult.l_urls.ToArray().Length == 0)
            {                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the grid whenever the main page width differs from the last recorded width,
        /// such as after a rotation, then records the new width. Size changes that leave the page
        /// width unchanged do nothing.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            var diff = Math.Abs(Application.Current.MainPage.Width - this.actualScreenWidth);
            if (diff > 0)
            {
                fillGrid();
                this.actualScreenWidth = Application.Current.MainPage.Width;
            }
        }
    }
}
