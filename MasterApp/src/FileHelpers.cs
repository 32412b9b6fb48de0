using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MasterApp.@static.Models;
using Newtonsoft.Json;
using PCLStorage;
using Plugin.Geolocator;
using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The app's local store in ISpecific's local folder: JSON text files for the survey list
    /// (surveys-&lt;type&gt;.txt with categories.txt), surveys (survey-&lt;id&gt;.txt), results
    /// (result-&lt;sid&gt;-0.txt), module props (moduleProps-&lt;sid&gt;.txt) and the menu
    /// (navItems.txt); module files in its subfolders, named &lt;sid&gt;-&lt;mid&gt;-&lt;name&gt;.
    /// </summary>
    public class FileHelpers
    {
        static readonly string[] folders = { "files", "photos", "videos", "audio", "pdf", "html" };

        ISpecific specific = DependencyService.Get<ISpecific>();

        public async Task init()
        {
            IFolder root = await FileSystem.Current.GetFolderFromPathAsync(specific.GetLocalDirectoryPath());
            foreach (string folder in folders)
            {
                await root.CreateFolderAsync(folder, CreationCollisionOption.OpenIfExists);
            }
        }

        T readJson<T>(string name) where T : class
        {
            string path = Path.Combine(specific.GetLocalDirectoryPath(), name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        void writeJson(string name, object value)
        {
            File.WriteAllText(Path.Combine(specific.GetLocalDirectoryPath(), name), JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Also stores the categories that came with the list (SettingsLocal.Default.categories).
        /// </summary>
        public void saveSurveysToFile(List<SurveyModel> surveys, int type)
        {
            writeJson("surveys-" + type + ".txt", surveys);
            if (SettingsLocal.Default.categories != null)
            {
                writeJson("categories.txt", SettingsLocal.Default.categories);
            }
        }

        public List<SurveyModel> loadSurveysFromFile(int type)
        {
            return readJson<List<SurveyModel>>("surveys-" + type + ".txt");
        }

        public CategoryModel loadSurveyCategoriesFromFile()
        {
            return readJson<CategoryModel>("categories.txt") ?? new CategoryModel();
        }

        public void saveSurveyToFile(SurveyModel survey)
        {
            writeJson("survey-" + survey.id + ".txt", survey);
        }

        public SurveyModel loadSurveyFromFile(int id)
        {
            return readJson<SurveyModel>("survey-" + id + ".txt");
        }

        static string resultFile(int sid)
        {
            return "result-" + sid + "-0.txt";
        }

        public string getLocalFilePathResult(int sid)
        {
            return Path.Combine(specific.GetLocalDirectoryPath(), resultFile(sid));
        }

        public void saveResultToFile(ResultModel result, int sid)
        {
            writeJson(resultFile(sid), result);
        }

        /// <summary>
        /// null when the survey has no result file yet.
        /// </summary>
        public ResultModel loadResultFromFile(int sid)
        {
            return readJson<ResultModel>(resultFile(sid));
        }

        public ResultElementModel getResultModelWithMID(int mid, List<ResultElementModel> results)
        {
            return results?.FirstOrDefault(r => r.mid == mid);
        }

        public URLModel getURLModelByTimeString(string time, List<URLModel> urls)
        {
            return urls?.FirstOrDefault(u => u.location != null && u.location.time == time);
        }

        /// <summary>
        /// Adds a captured file (its name in the kind's folder) to the module's result entry with
        /// the capture time and the GPS position, saves the result and returns the new entry.
        /// </summary>
        public async Task<URLModel> saveFileToResult(string filename, string kind, ModuleModel model)
        {
            URLModel url = new URLModel { url = filename };
            url.location.time = DateTime.Now.ToString("dd.MM.yy - HH:mm:ss");
            try
            {
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                url.location.latitude = position.Latitude;
                url.location.longitude = position.Longitude;
            }
            catch (Exception)
            {
                // No fix (GPS off or timed out): the capture is kept without a position.
            }

            ResultModel result = loadResultFromFile(model.sid) ?? new ResultModel { sid = model.sid };
            ResultElementModel element = getResultModelWithMID(model.id, result.result);
            if (element == null)
            {
                element = new ResultElementModel { mid = model.id };
                result.result.Add(element);
            }
            element.l_urls.Add(url);
            saveResultToFile(result, model.sid);
            return url;
        }

        /// <summary>
        /// Removes the module's result entry whose capture time is the given text (the label the
        /// views show for a capture); the file itself is deleted by the caller.
        /// </summary>
        public Task removeFileFromResult(string time, string kind, ModuleModel model)
        {
            ResultModel result = loadResultFromFile(model.sid);
            ResultElementModel element = getResultModelWithMID(model.id, result?.result);
            URLModel url = getURLModelByTimeString(time, element?.l_urls);
            if (url != null)
            {
                element.l_urls.Remove(url);
                saveResultToFile(result, model.sid);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The props of a survey's modules by module id; empty when none are stored.
        /// </summary>
        public Dictionary<int, ModuleProps> LoadModulePropsFromFile(int sid)
        {
            return readJson<Dictionary<int, ModuleProps>>("moduleProps-" + sid + ".txt") ?? new Dictionary<int, ModuleProps>();
        }

        public void SaveModulePropsToFile(Dictionary<int, ModuleProps> props, int sid)
        {
            writeJson("moduleProps-" + sid + ".txt", props);
        }

        public void saveNavItemsToFile(List<NavItemModel> items)
        {
            writeJson("navItems.txt", items);
        }

        public List<NavItemModel> loadNavItemsFromFile()
        {
            return readJson<List<NavItemModel>>("navItems.txt");
        }

        /// <summary>
        /// The files of a subfolder of the local folder ("" for the local folder itself).
        /// </summary>
        public async Task<IList<IFile>> getFilesFromFolder(string folder)
        {
            IFolder dir = await FileSystem.Current.GetFolderFromPathAsync(folder == "" ? specific.GetLocalDirectoryPath() : specific.GetLocalDirectoryPath(folder));
            return dir == null ? new List<IFile>() : await dir.GetFilesAsync();
        }

        public bool exists(string path)
        {
            return File.Exists(path);
        }

        public async Task deleteFile(string path)
        {
            IFile file = await FileSystem.Current.GetFileFromPathAsync(path);
            if (file != null)
            {
                await file.DeleteAsync();
            }
        }

        /// <summary>
        /// The name of the module's file on the server, taken from its URL.
        /// </summary>
        public string getOriginalFileName(ModuleModel model)
        {
            return Path.GetFileName(model.elements[0].url.Split('?')[0]);
        }

        public string getFileName(ModuleModel model)
        {
            return model.sid + "-" + model.id + "-" + getOriginalFileName(model);
        }

        public string getLocalFilePath(ModuleModel model, string folder)
        {
            return Path.Combine(specific.GetLocalDirectoryPath(folder), getFileName(model));
        }

        public string getMimeType(string filename)
        {
            switch (Path.GetExtension(filename ?? "").ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return MIME_TYPES.IMAGE_JPG;
                case ".png": return MIME_TYPES.IMAGE_PNG;
                case ".mp4": return MIME_TYPES.VIDEO;
                case ".pdf": return MIME_TYPES.PDF;
                case ".doc":
                case ".docx": return MIME_TYPES.WORD;
                case ".xls":
                case ".xlsx": return MIME_TYPES.EXCEL;
                case ".zip": return MIME_TYPES.ZIP;
                default: return "*/*";
            }
        }

        /// <summary>
        /// Unzips the archive into targetFolder/name, replacing what an earlier download left there.
        /// </summary>
        public Task UnCompressFile(string zipPath, string targetFolder, string name)
        {
            return Task.Run(() =>
            {
                string target = Path.Combine(targetFolder, name);
                if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }
                ZipFile.ExtractToDirectory(zipPath, target);
            });
        }

        /// <summary>
        /// Copies a folder with its subfolders into the shared directory under name and returns
        /// the copy's path.
        /// </summary>
        public Task<string> copyFolderToShared(string path, string name)
        {
            string target = Path.Combine(specific.GetSharedDirectory(), name);
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(path.Length).TrimStart('/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            return Task.FromResult(target);
        }

        public Network getNetwork()
        {
            return SettingsLocal.Default.Network ??= new Network(Constants.FTP_SSL);
        }
    }
}
