using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MasterApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowImageModuleView : ContentView
    {
        public ModuleModel model;
        FileHelpers fh;
        bool exists;

        public ShowImageModuleView(ModuleModel m)
        {
            InitializeComponent();

            // in special cases where a deleted module is deleted later
            // and has no elements, we exit here and leave an empty content view
            // if we don't the following m.elements[0] will throw an index exception
            try { if (m == null || m.elements == null || m.elements.Count == 0 || m.elements[0] == null || m.elements[0].url == null || m.elements[0].url == "") return; } catch (Exception ex) { return; }

            fh = new FileHelpers();

            model = m;

            // A zero height hides the label without leaving an empty line.
            if (model.title == "" || model.showTitle == 0)
                moduleTitle.HeightRequest = 0;
            else
                moduleTitle.Text = model.title;

            if (model.text == "")
                moduleText.HeightRequest = 0;
            else
                moduleText.Text = model.text;

            // Both sides use half the page width, so the image stays square; e.g. a 400-wide page
            // gives a 200 by 200 box.
            image.WidthRequest = Application.Current.MainPage.Width / 2;
            image.HeightRequest = Application.Current.MainPage.Width / 2;

            string newpath = fh.getLocalFilePath(model, "files");
            // The local path and original name are stored on the element because the tap handler
            // reads them later to open the file and pick its MIME type.
            model.elements[0].localUrl = newpath;
            model.elements[0].filename = fh.getOriginalFileName(model);

            long size = model.elements[0].filesize;

            exists = fh.exists(newpath); // if file exists

            double fs = 0;
            if (exists)
                fs = DependencyService.Get<ISpecific>().filesize(newpath); // we request the file size

            if (exists)
            {
                // if the local file size equals the file size on the server (size), or if the server size is unknown
                if (fs > 0 && Math.Abs(fs - size) < 1 || size == 0)
                {
                    loadImage();
                }
                else
                {
                    // if none of this is true, we download the file again
                    if (!String.IsNullOrEmpty(model.elements[0].url))
                    {
                        downloadFile(model);
                    }
                }
            }
            else
            {
                // if the file doesn't exist, we download it from the server
                if (!String.IsNullOrEmpty(model.elements[0].url))
                {
                    downloadFile(model);
                }
            }

            addRecognizers();
        }


        /// <summary>
        /// Taps are handled only on the image; the local copy opens only once the exists flag is
        /// set, otherwise a tap starts another download.
        /// </summary>
        public void addRecognizers()
        {
            TapGestureRecognizer t = new TapGestureRecognizer();
            t.Tapped += (s, e) =>
            {
                // if the file exists, we open it
                if (exists)
                {
                    DependencyService.Get<IDocumentViewer>().ShowDocumentFile(model.elements[0].localUrl, fh.getMimeType(model.elements[0].filename));
                }
                else
                {
                    // if not, and the module has an external url, we want to download the file again... may be it was deleted from the file system manually, for whatever reason
                    if (!String.IsNullOrEmpty(model.elements[0].url))
                    {
                        downloadFile(model);
                    }
                }
            };

            image.GestureRecognizers.Add(t);
        }


        // check if the local file's size is 0 bytes
        // if so, delete it and download it again
        // if not, assume that it's ok and load it into the image view
        public async void loadImage()
        {
            try
            {
                // The path is built again here instead of reading localUrl.
                string path = fh.getLocalFilePath(model, "files");

                long fileSize = DependencyService.Get<ISpecific>().filesize(path);

                if (fileSize == 0)
                {
                    await fh.deleteFile(path);
                    downloadFile(model);
                }
                else
                {
                    try {
                        image.Source = path;
                    }
                    catch (Exception ex) { }
                }
            }
            catch (Exception ex)
            {
            }
        }



        public void downloadFile(ModuleModel m)
        {
            Network network = new Network(Constants.FTP_SSL);

            // The subscription is keyed to this Network instance as sender, so it reacts only to
            // completion of this download; each call subscribes a new instance.
            MessagingCenter.Subscribe<INetwork>(network,"FileTransferComplete", (sender) =>
            {
                // loadImage checks the size again, so a finished download that left a zero-byte
                // file is deleted and fetched once more.
                loadImage();
                exists = true;
            }, network);

            network.downloadFile(m, false);
        }
    }
}
