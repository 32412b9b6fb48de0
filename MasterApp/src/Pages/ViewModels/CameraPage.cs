// TakeVideoModuleView and RecordAudioModuleView name Shot without importing CameraPage.
global using static MasterApp.Pages.ViewModels.CameraPage;

namespace MasterApp.Pages.ViewModels
{
    public static class CameraPage
    {
        /// <summary>
        /// One captured file as ImageGridView shows it: Path is the file (or the placeholder),
        /// Source the picture shown for it, Title its capture time.
        /// </summary>
        public class Shot
        {
            public string Path { get; set; }
            public string Source { get; set; }
            public string Title { get; set; }
            public bool Uploaded { get; set; }

            public Shot()
            {
            }

            public Shot(string path, string source, string title, bool uploaded)
            {
                Path = path;
                Source = source;
                Title = title;
                Uploaded = uploaded;
            }
        }
    }
}
