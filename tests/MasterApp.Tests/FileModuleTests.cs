/*
 * Drives survey 101's file modules with the phone's text commands and reads each file tile's state
 * from the status image names in the screen dump. Each test starts its own phone in its own folder
 * under the fixture's directory, so files downloaded in one test are never seen by another. An
 * optional prepare callback receives the phone's folder after the login and before the survey
 * opens, where a test seeds files and module properties that the survey page then reads. Downloads
 * land in the files subfolder as survey id, module id and file name joined by hyphens, and html
 * zips are unpacked into a folder named after their module id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MasterApp.@static.Models;
using MasterApp.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace MasterApp.Tests
{
    // The file modules of survey 101's page "Dateien" (send_pdf 1010, send_image 1011, send_video 1012,
    // send_htmlzip 1013) through FormsHost's phone with the in-process backend.
    [Collection("app statics")]
    public class FileModuleTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;

        public FileModuleTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        // anna logged in, survey 101 open on a wide screen; prepare runs before the survey opens.
        FormsHost.Phone StartPhone(string name, Action<string> prepare = null)
        {
            var phone = backend.StartPhone(name);
            phone.Execute("tap Settings");
            phone.Execute("type Username anna");
            phone.Execute("type Password anna-pass-1");
            // Answers OK as long as a login alert is on screen, since how many alerts appear
            // depends on the account's history; a fixed count could leave one open or answer one
            // too many.
            for (var screen = phone.Execute("tap SaveButton"); screen.Contains("alert: Login"); )
                screen = phone.Execute("answer OK");
            // The seeding happens before the course is opened, so its page starts from the seeded
            // state.
            prepare?.Invoke(Path.Combine(backend.Dir, name, "files"));
            foreach (var command in new[] { "tap Home", "size 1280 800", "tap MOLA", "tap Grundkurs Elektrik" })
                phone.Execute(command);
            return phone;
        }

        /// <summary>
        /// Keeps the screen lines that start with the status image prefix and cuts those 19
        /// characters off, leaving one image name per file tile in screen order: index 0 is the
        /// pdf, 2 the video.
        /// </summary>
        static string[] Status(string screen) => screen.Split('\n').Where(l => l.StartsWith("image statusImage: ")).Select(l => l.Substring(19)).ToArray();

        string ServerFile(string name) => backend.ServerFile("wp-content/uploads/app/" + name);

        [Fact]
        public void A_tap_downloads_the_file_and_the_next_tap_opens_it()
        {
            var phone = StartPhone("open");
            string files = Path.Combine(backend.Dir, "open", "files", "files");
            string pdf = Path.Combine(files, "101-1010-sicherheitshandbuch.pdf");
            // On a fresh phone all four tiles show as not downloaded.
            Assert.Equal(new[] { "n_downloaded.png", "n_downloaded.png", "n_downloaded.png", "n_downloaded.png" }, Status(phone.Execute("tap Praxis")));

            // The first tap only downloads; the second tap opens the file, marks it read and logs
            // the viewer call.
            Assert.Equal("downloaded.png", Status(phone.Execute("tap Sicherheitshandbuch"))[0]);
            Assert.Equal(File.ReadAllBytes(ServerFile("sicherheitshandbuch.pdf")), File.ReadAllBytes(pdf));

            Assert.Equal("read.png", Status(phone.Execute("tap Sicherheitshandbuch"))[0]);
            Assert.Contains("[pdf viewer] opens " + pdf + ", printing allowed", phone.Output);
            // The video likewise needs a first tap to download before the second opens it.
            phone.Execute("tap Einführungsvideo");
            Assert.Equal("read.png", Status(phone.Execute("tap Einführungsvideo"))[2]);
            Assert.Contains("[viewer] opens " + Path.Combine(files, "101-1012-einfuehrung.mp4") + " (video/mp4)", phone.Output);

            // A sheet left with the back key leaves the next sheet's Delete to its own file.
            phone.Execute("long Sicherheitshandbuch");
            phone.Execute("back");
            phone.Execute("long Einführungsvideo");
            Assert.Equal("n_downloaded.png", Status(phone.Execute("answer " + AppResource.Delete))[2]);
            // Only the pdf remains, so the delete answered on the video's sheet removed the video
            // and nothing else.
            Assert.Equal(new[] { pdf }, Directory.GetFiles(files));
        }

        // An update on the phone (an older copy): once downloaded again, a tap marks it read.
        [Fact]
        public void A_reloaded_update_is_marked_read_when_opened()
        {
            // The copy is in place before the survey opens, so the first view of Praxis already
            // shows the pdf with the update status.
            var phone = StartPhone("update", files => File.Copy(ServerFile("sicherheitshandbuch.pdf"), Path.Combine(files, "files", "101-1010-sicherheitshandbuch.pdf")));
            Assert.Equal("update.png", Status(phone.Execute("tap Praxis"))[0]);
            phone.Execute("long Sicherheitshandbuch");
            phone.Execute("answer " + AppResource.Reload);
            Assert.Equal("read.png", Status(phone.Execute("tap Sicherheitshandbuch"))[0]);
        }

        // "Load all data" with every file on the phone and up to date except what the case does to
        // the video (1012): a queued file is downloaded with "i/n" in the overlay, none gives the notice.
        [Theory]
        [InlineData("missing", true)]
        [InlineData("size", true)]
        [InlineData("size-viewed", false)]
        [InlineData("older", true)]
        [InlineData("complete", false)]
        public void Load_all_data_downloads_what_is_missing_incomplete_and_unread_or_older_than_the_server(string video, bool queued)
        {
            string local = Path.Combine(backend.Dir, "all-" + video, "files", "files", "101-1012-einfuehrung.mp4");
            var phone = StartPhone("all-" + video, files =>
            {
                // Every file is copied in with updatedTimestamp set to now, so each counts as up
                // to date; viewed is true only in the size-viewed case.
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var props = new Dictionary<int, ModuleProps>();
                foreach (var (mid, name) in new[] { (1010, "sicherheitshandbuch.pdf"), (1011, "schaltplan.jpg"), (1012, "einfuehrung.mp4"), (1013, "lernmodul.zip") })
                {
                    File.Copy(ServerFile(name), Path.Combine(files, "files", "101-" + mid + "-" + name));
                    props[mid] = new ModuleProps { updatedTimestamp = now, viewed = video == "size-viewed" };
                }
                if (video == "missing")
                    File.Delete(local);
                // Both size cases cut the video to 10 bytes; size-viewed is expected not to be
                // queued, so a short file that is already viewed is left alone.
                if (video.StartsWith("size"))
                    File.WriteAllBytes(local, new byte[10]);
                // One second before the server file's last write time, so the server copy counts
                // as newer and the video is queued.
                if (video == "older")
                    props[1012].updatedTimestamp = new DateTimeOffset(File.GetLastWriteTimeUtc(ServerFile("einfuehrung.mp4"))).ToUnixTimeSeconds() - 1;
                // Written as JSON keyed by module id into the properties file for survey 101,
                // which the phone reads when the survey opens.
                File.WriteAllText(Path.Combine(files, "moduleProps-101.txt"), JsonConvert.SerializeObject(props));
            });
            var overlay = new List<string>();
            // Collects every overlay text; only those starting with the file label are compared,
            // and a single queued file gives one such text ending in 1/1.
            MessagingCenter.Subscribe<object, MessagingModel>(this, "DisplayOverlay", (sender, m) => overlay.AddRange(m.text ?? new string[0]));

            phone.Execute("tap burger");
            var screen = phone.Execute("answer " + AppResource.Load_all_data);

            Assert.Equal(queued ? new[] { AppResource.File + ": einfuehrung.mp4 \n 1/1" } : new string[0], overlay.Where(t => t.StartsWith(AppResource.File)));
            Assert.Equal(!queued, screen.Contains("alert: " + AppResource.Download + " | " + AppResource.Info_all_data_up_to_date));
            // The local length shows whether a download happened: the server's length after one,
            // or the 10 bytes left in the size-viewed case.
            Assert.Equal(video == "size-viewed" ? 10 : new FileInfo(ServerFile("einfuehrung.mp4")).Length, new FileInfo(local).Length);
        }

        [Fact]
        public void An_html_zip_is_unzipped_into_its_module_folder_opened_as_index_and_replaced_on_reload()
        {
            var phone = StartPhone("zip");
            // The unpack folder is named by module id, not by the zip's file name.
            string folder = Path.Combine(backend.Dir, "zip", "files", "html", "1013");
            phone.Execute("tap Praxis");
            phone.Execute("tap Lernmodul");

            // The tap before this one downloads and unpacks the zip; this one opens the index
            // page.
            var screen = phone.Execute("tap Lernmodul");
            // The index page is opened with a query string appended, so the match stops at the
            // question mark.
            Assert.Contains("web: file://" + folder + "/index.html?", screen);
            Assert.Contains("Ein Schritt nach dem anderen.", screen);

            // Replaces the server's zip with one holding only a new index.html, which Reload has
            // to fetch and unpack over the old folder.
            File.Delete(ServerFile("lernmodul.zip"));
            using (var zip = ZipFile.Open(ServerFile("lernmodul.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("index.html").Open()))
                writer.Write("<html><body><p>Zweite Fassung</p></body></html>");
            phone.Execute("tap backButton");
            phone.Execute("long Lernmodul");
            phone.Execute("answer " + AppResource.Reload);
            Assert.Contains("Zweite Fassung", phone.Execute("tap Lernmodul"));

            phone.Execute("tap backButton");
            phone.Execute("long Lernmodul");
            phone.Execute("answer " + AppResource.Delete);
            // Delete removes the whole unpacked folder, not just the zip.
            Assert.False(Directory.Exists(folder));
        }
    }
}
