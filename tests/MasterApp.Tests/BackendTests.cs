/*
 * Runs the app's REST and file-transfer code against an in-process backend that BackendFixture
 * starts once for each test class, with the app's static connection settings pointed at it. A test
 * logs in by writing user name, password and device id into AppProperties and calling
 * RestService.userLogin, and a successful login fills the other user properties that later calls
 * read. Network reports transfers over MessagingCenter, so the transfer tests subscribe before
 * starting and unsubscribe in finally blocks, which keeps their handlers out of other tests. Every
 * class shares the "app statics" collection, so xUnit does not run them in parallel over these
 * shared statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using MasterApp;
using MasterApp.@static.Models;
using Xamarin.Forms;
using Xunit;

namespace MasterApp.Tests
{
    /// <summary>
    /// The stand-in backend in-process on a free loopback port (FTP one above), the app's settings
    /// pointed at it and its preferences in a fresh folder.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        public WpServer.Server Server { get; }
        /// <summary>
        /// A new temp folder for each fixture instance, so the server data, settings and phone
        /// folders of one test class never meet those of another.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "MasterAppTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The server is started first because the URL and FTP settings below are read from it; the
        /// settings file path is set here, before any test or phone touches the preferences.
        /// </summary>
        public BackendFixture()
        {
            Server = WpServer.Server.Start(FreePortPair(), Path.Combine(dir, "server"));
            Plugin.Settings.CrossSettings.FilePath = Path.Combine(dir, "settings.json");
            ConstantsCommon.baseURL = Server.Url;
            // The FTP address is host and port with no scheme.
            ConstantsCommon.FTP_URL = "127.0.0.1:" + Server.FtpPort;
            ConstantsCommon.FTP_USER = "appftp";
            ConstantsCommon.FTP_PASS = "ftp-pass-7";
            ConstantsCommon.FTP_REPLACE_URL = Server.Url;
            ConstantsCommon.encodeString = "MasterAppKey-42";
            ConstantsCommon.bearerToken = "stand-in-bearer-token";
        }

        public string Dir => dir;

        // FormsHost's phone started on this backend, its data in Dir/name; while the phone is offline,
        // the backend cuts its connections off.
        public FormsHost.Phone StartPhone(string name)
        {
            var phone = new FormsHost.Phone();
            // Offline is one delegate on the server, so the most recently started phone decides
            // whether the backend refuses connections; starting a second phone on the same fixture
            // hands that control to it.
            Server.Offline = () => !phone.Online;
            phone.Start(Server.Url, Path.Combine(dir, name));
            return phone;
        }

        // The phone with anna logged in (a second answer: her account was on an earlier phone), on
        // the home page.
        public FormsHost.Phone StartPhoneAsAnna(string name)
        {
            var phone = StartPhone(name);
            // The commands run in this order; each "answer OK" dismisses one alert, so the count
            // has to match the alerts this login raises, or tap Home would be sent while a dialog
            // is still open.
            foreach (var command in new[] { "tap Settings", "type Username anna", "type Password anna-pass-1", "tap SaveButton", "answer OK", "answer OK", "tap Home" })
                phone.Execute(command);
            return phone;
        }

        // The server's copy of a file of its web site.
        public string ServerFile(string webPath) => Path.Combine(Server.DataDir, "ftp", "html", "wordpress", webPath);

        /// <summary>
        /// Binding port 0 lets the OS pick any free loopback port; the loop then checks that the
        /// port above it binds too and retries with a new port when it does not.
        /// </summary>
        static int FreePortPair()
        {
            while (true)
            {
                var first = new TcpListener(IPAddress.Loopback, 0);
                first.Start();
                int port = ((IPEndPoint)first.LocalEndpoint).Port;
                try
                {
                    // Example: if the first listener gets 50000 and 50001 binds, 50000 is
                    // returned; if 50001 throws SocketException, the catch swallows it and the
                    // loop starts over.
                    var second = new TcpListener(IPAddress.Loopback, port + 1);
                    second.Start();
                    second.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    // Runs on both paths, so nothing stays bound and only the port number is
                    // returned.
                    first.Stop();
                }
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [Collection("app statics")]
    public class BackendTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;

        public BackendTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        /// <summary>
        /// userLogin takes no arguments and reads all three values from AppProperties, so they are
        /// written first; its result is false for a refused login, as the wrong password case
        /// shows.
        /// </summary>
        static async Task<bool> Login(string user, string password, string device)
        {
            AppProperties.UserName = user;
            AppProperties.UserPassword = password;
            AppProperties.DeviceID = device;
            return await new RestService().userLogin();
        }

        /// <summary>
        /// Runs the whole sequence with the encryptData switch on and off and expects identical
        /// stored values either way.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Login_right_stores_the_users_values_and_wrong_is_refused(bool encryptData)
        {
            // encryptData is a static every test shares, so finally sets it back to true whatever
            // the outcome, keeping the false case out of later tests.
            ConstantsCommon.encryptData = encryptData;
            try
            {
                Assert.True(await Login("anna", "anna-pass-1", "device-a"));
                Assert.Equal("anna@example.org", AppProperties.UserEmail);
                Assert.Equal("7", AppProperties.UserID);
                Assert.False(AppProperties.UserIsAdmin);
                Assert.Equal("kurs-elektrik,kurs-sicherheit", AppProperties.UserGroups);
                Assert.Equal("app_menu", AppProperties.MainMenuName);
                List<NavItemModel> menu = await new RestService().GetAllNavItems();
                Assert.True(menu.Single(i => i.title == "Schulungen").hasChildren);
                Assert.Equal(1, menu.Single(i => i.title == "Hersteller").open_new_window);

                // A second login on the same device replaces the stored user, so the admin flag
                // and the admin menu name take over.
                Assert.True(await Login("admin", "admin-pass-1", "device-a"));
                Assert.True(AppProperties.UserIsAdmin);
                Assert.Equal("app_menu_admin", AppProperties.MainMenuName);

                // A wrong password returns false instead of throwing and leaves the server's error
                // code in errorMessageLogin.
                Assert.False(await Login("anna", "wrong", "device-a"));
                Assert.Equal("wrongPassword", ConstantsCommon.errorMessageLogin);
            }
            finally
            {
                ConstantsCommon.encryptData = true;
            }
        }

        [Fact]
        public async Task Another_device_is_reported_and_its_survey_load_refused()
        {
            Assert.True(await Login("anna", "anna-pass-1", "device-a"));
            var rs = new RestService();
            // The check compares AppProperties.DeviceID with the device of the last login; it
            // reports false while they match.
            Assert.False(await rs.TestDifferentDeviceIDs());

            AppProperties.DeviceID = "device-b";
            Assert.True(await rs.TestDifferentDeviceIDs());
            // In the mismatched state a survey load returns null and records tokenDoesntMatch in
            // SettingsLocal.
            Assert.Null(await rs.getSurveysByMail(0));
            Assert.Equal((int)AppProperties.Api_errors.tokenDoesntMatch, SettingsLocal.Default.loadSurveyError);

            // A new login from the changed device makes that device current again, so the check
            // turns false.
            Assert.True(await rs.userLogin());
            Assert.False(await rs.TestDifferentDeviceIDs());
        }

        [Fact]
        public async Task The_users_surveys_come_back_with_their_categories()
        {
            Assert.True(await Login("anna", "anna-pass-1", "device-s"));
            // Besides returning the surveys in id order, this call stores the category tree in
            // SettingsLocal.Default.categories, which the next lines read.
            List<SurveyModel> surveys = await new RestService().getSurveysByMail(0);

            Assert.Equal(new[] { 101, 102, 103, 104 }, surveys.Select(s => s.id));
            Assert.Equal((int)AppProperties.Api_errors.none, SettingsLocal.Default.loadSurveyError);
            CategoryModel categories = SettingsLocal.Default.categories;
            Assert.Contains(categories.main, c => c.SequenceEqual(new[] { "Technik", "Engineering", "Ingeniería" }));
            Assert.All(new[] { categories.main, categories.sub, categories.sub_1, categories.sub_2 }, level => Assert.NotEmpty(level));
            SurveyModel course = surveys[0];
            Assert.Equal(new[] { "Technik" }, course.categories[0]);
            Assert.Equal(new[] { "Theorie", "Praxis" }, course.categories[3]);
            Assert.Contains(surveys, s => s.title == "Hilfe");
            Assert.Contains(surveys, s => s.isDemoModel);

            // The send_pdf element's filesize has to equal the byte length of the server's copy of
            // the pdf.
            SurveyModel full = await new RestService().getSurveyByID(101, false);
            ModuleModel pdf = full.modules.Single(m => m.slug == "send_pdf");
            Assert.Equal(new FileInfo(backend.ServerFile("wp-content/uploads/app/sicherheitshandbuch.pdf")).Length, pdf.elements[0].filesize);
            // Survey 105 asked for with the third argument 1 is expected to give null rather than
            // throw.
            Assert.Null(await new RestService().getSurveyByID(105, false, 1));
        }

        [Fact]
        public async Task A_result_and_a_start_date_are_kept_and_returned()
        {
            Assert.True(await Login("anna", "anna-pass-1", "device-r"));
            // Two calls with -1 and the same survey must return the same result id, so the server
            // keeps one result for this user and survey and hands it back with the uploaded
            // elements.
            ResultModel result = await new RestService().getResultModel(-1, 101);
            result.result.Add(new ResultElementModel { mid = 1005, value = "Anna" });
            Assert.True(await new RestService().uploadResult(result));

            ResultModel again = await new RestService().getResultModel(-1, 101);
            Assert.Equal(result.id, again.id);
            Assert.Equal("Anna", again.result.Single(r => r.mid == 1005).value);

            var first = new SurveyTimingModel { uid = 7, sid = 102, start_date = "01.02.2025 10:00" };
            // The first call stores the start date; a later date sent without the extra argument
            // gets the stored one back, and only passing true overwrites it.
            Assert.Equal("01.02.2025 10:00", (await new RestService().setSurveyStartDate(first)).start_date);
            var later = new SurveyTimingModel { uid = 7, sid = 102, start_date = "05.02.2025 09:30" };
            Assert.Equal("01.02.2025 10:00", (await new RestService().setSurveyStartDate(later)).start_date);
            Assert.Equal("05.02.2025 09:30", (await new RestService().setSurveyStartDate(later, true)).start_date);
        }

        /// <summary>
        /// A new module with one element pointing at the server's video, so downloadFile saves it
        /// to the given local path; each test passes its own path.
        /// </summary>
        ModuleModel VideoModule(string local) => new ModuleModel
        {
            elements = new List<ElementsModel> { new ElementsModel { url = backend.Server.Url + "/wp-content/uploads/app/einfuehrung.mp4", localUrl = local } }
        };

        [Fact]
        public async Task A_download_reports_progress_and_completes_with_the_same_bytes()
        {
            string local = Path.Combine(backend.Dir, "download", "video.mp4");
            var network = new Network(false);
            var percents = new List<long>();
            int completed = 0;
            object subscriber = new object();
            // Progress messages carry a long[] whose element 1 is collected as the percentage; the
            // test expects at least one, the last at 100, and exactly one completion message.
            MessagingCenter.Subscribe<INetwork, long[]>(subscriber, "FileTransferProgress", (sender, args) => percents.Add(args[1]));
            MessagingCenter.Subscribe<INetwork>(subscriber, "FileTransferComplete", sender => completed++);
            try
            {
                Assert.True(await network.downloadFile(VideoModule(local), false));
            }
            finally
            {
                MessagingCenter.Unsubscribe<INetwork, long[]>(subscriber, "FileTransferProgress");
                MessagingCenter.Unsubscribe<INetwork>(subscriber, "FileTransferComplete");
                // disconnect sits in finally so it runs even when the assertion above throws.
                network.disconnect();
            }
            Assert.Equal(1, completed);
            Assert.NotEmpty(percents);
            Assert.Equal(100, percents.Last());
            Assert.Equal(File.ReadAllBytes(backend.ServerFile("wp-content/uploads/app/einfuehrung.mp4")), File.ReadAllBytes(local));
        }

        [Fact]
        public async Task An_aborted_download_stops_without_completion_or_file()
        {
            string local = Path.Combine(backend.Dir, "aborted", "video.mp4");
            var network = new Network(false);
            int completed = 0;
            object subscriber = new object();
            // abortTransfer is called from the first progress message, so the transfer stops
            // partway; downloadFile then returns false, sends no completion and may leave no
            // partial file behind.
            MessagingCenter.Subscribe<INetwork, long[]>(subscriber, "FileTransferProgress", (sender, args) => network.abortTransfer());
            MessagingCenter.Subscribe<INetwork>(subscriber, "FileTransferComplete", sender => completed++);
            try
            {
                Assert.False(await network.downloadFile(VideoModule(local), false));
            }
            finally
            {
                MessagingCenter.Unsubscribe<INetwork, long[]>(subscriber, "FileTransferProgress");
                MessagingCenter.Unsubscribe<INetwork>(subscriber, "FileTransferComplete");
                network.disconnect();
            }
            Assert.Equal(0, completed);
            Assert.False(File.Exists(local));
        }

        [Fact]
        public async Task An_upload_lands_at_the_path_the_server_gave()
        {
            Assert.True(await Login("anna", "anna-pass-1", "device-u"));
            ResultModel result = await new RestService().getResultModel(-1, 101);
            // The server gives a path relative to its FTP root and the web url the same bytes are
            // served at.
            FileModel target = await new RestService().getUploadImagePath(result.id, "foto.jpg");
            string local = Path.Combine(backend.Dir, "foto.jpg");
            // 50000 bytes cycling through 0 to 252, so a lost or shifted block changes the content
            // and the byte comparison fails.
            byte[] photo = Enumerable.Range(0, 50000).Select(i => (byte)(i % 253)).ToArray();
            File.WriteAllBytes(local, photo);

            var done = new TaskCompletionSource<bool>();
            object subscriber = new object();
            MessagingCenter.Subscribe<INetwork>(subscriber, "FileTransferComplete", sender => done.TrySetResult(true));
            var network = new Network(false);
            try
            {
                // The upload is not awaited; its end is known only from FileTransferComplete, and
                // WhenAny with a 20 second delay turns a missing message into a failed Assert.Same
                // instead of a hang.
                network.uploadFileAsync(local, target.path);
                Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(20000)));
            }
            finally
            {
                MessagingCenter.Unsubscribe<INetwork>(subscriber, "FileTransferComplete");
                network.disconnect();
            }
            // target.path is appended, not combined, so it has to begin with a separator to land
            // inside the ftp folder.
            Assert.Equal(photo, File.ReadAllBytes(Path.Combine(backend.Server.DataDir, "ftp") + target.path));
            using (var http = new HttpClient())
            {
                Assert.Equal(photo, await http.GetByteArrayAsync(target.url));
            }
        }
    }
}
