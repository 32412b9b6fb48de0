/*
 * Exercises survey 101's capture modules: photos and videos come from files handed to the phone's
 * camera command, recordings from two taps on take, and each capture is stored in the phone's
 * result file under its module id with a time and position. Uploads run beside the phone's UI
 * thread, so the tests poll with WaitFor on the phone's result file and on the backend's db.json
 * until both show them. Progress is followed through the first text of each DisplayOverlay
 * message. OpenMediaPage can seed a result file before the course opens, so the page starts from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace MasterApp.Tests
{
    // The capture modules of survey 101's page "Medien" (upload_image 1014, upload_video 1015,
    // upload_audio 1016) through FormsHost's phone with the in-process backend.
    [Collection("app statics")]
    public class MediaModuleTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;
        /// <summary>
        /// xUnit builds a new instance for each test, so this list starts empty each time; the
        /// chain test also clears it after setup to drop the texts of opening the page.
        /// </summary>
        readonly List<string> overlayTexts = new List<string>();

        public MediaModuleTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        // anna logged in, on page "Medien"; files: the phone's module folders, a result to start from.
        FormsHost.Phone OpenMediaPage(string dir, string result = null)
        {
            // Only the folder name of dir is passed on, and the phone keeps its data under the
            // fixture's directory with that name, so dir must be a direct child of backend.Dir for
            // the file paths used here to point into the phone's data.
            var phone = backend.StartPhone(Path.GetFileName(dir));
            // Only the first text of each overlay is kept, the part the tests compare.
            MessagingCenter.Subscribe<object, MessagingModel>(this, "DisplayOverlay", (s, m) => overlayTexts.AddRange(m.text?.Take(1) ?? new string[0]));
            // The second answer: her account was on an earlier phone.
            foreach (var command in new[] { "tap Settings", "type Username anna", "type Password anna-pass-1", "tap SaveButton", "answer OK", "answer OK", "tap Home", "tap MOLA" })
                phone.Execute(command);
            // Written after MOLA and before the course opens, so the page loads this result rather
            // than a new one.
            if (result != null)
                File.WriteAllText(Path.Combine(dir, "files", "result-101-0.txt"), result);
            phone.Execute("tap Grundkurs Elektrik");
            phone.Execute("tap Praxis");
            phone.Execute("tap seite-5.png");
            return phone;
        }

        /// <summary>
        /// Reads the phone's result file anew on each call; Single throws if the module is missing
        /// or appears twice.
        /// </summary>
        static List<URLModel> Urls(string dir, int mid) => Result(dir).result.Single(r => r.mid == mid).l_urls;

        /// <summary>
        /// The ! only silences the compiler's null warning; a file holding JSON null still gives
        /// null.
        /// </summary>
        static ResultModel Result(string dir) =>
            JsonConvert.DeserializeObject<ResultModel>(File.ReadAllText(Path.Combine(dir, "files", "result-101-0.txt")))!;

        // The transfers run beside the phone's UI thread: wait until they have done their part.
        static void WaitFor(Func<bool> done)
        {
            // Up to 100 tries at 100 ms, about ten seconds; IO and JSON errors count as not done
            // yet, since a file may be read while it is being written, and after the last try it
            // returns silently, leaving the assertions that follow to fail.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                try
                {
                    if (done())
                        return;
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                }
            }
        }

        // The captures of a module in the result the backend keeps for anna.
        JToken[] ServerUrls(int mid) =>
            JObject.Parse(File.ReadAllText(Path.Combine(backend.Server.DataDir, "db.json"))).SelectToken("results['7-101'].result")?
                .FirstOrDefault(r => (int)r["mid"]! == mid)?["l_urls"]?.ToArray() ?? new JToken[0];

        [Fact]
        public void Captures_are_stored_with_time_and_position_complete_the_page_and_are_uploaded_with_the_result()
        {
            string dir = Path.Combine(backend.Dir, "capture");
            var phone = OpenMediaPage(dir);
            File.WriteAllBytes(Path.Combine(backend.Dir, "shot.jpg"), new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(backend.Dir, "shot.mp4"), new byte[] { 0, 0, 0, 24, 1, 2 });
            // The position the app stores with each capture; it is cleared afterwards so later
            // tests get none.
            CrossGeolocator.Position = new Position { Latitude = 48.137, Longitude = 11.575 };

            // The camera command names the file that the next camera use returns, so it has to
            // come before the tap that takes the picture.
            phone.Execute("camera " + Path.Combine(backend.Dir, "shot.jpg"));
            phone.Execute("tap Foto.png");
            phone.Execute("camera " + Path.Combine(backend.Dir, "shot.mp4"));
            phone.Execute("tap Video.png");
            // Two taps on take start and stop a recording for the audio module; the screen after
            // the second is kept for the time labels.
            phone.Execute("tap take");
            string screen = phone.Execute("tap take");
            CrossGeolocator.Position = null;

            var captures = new[] { (1014, "photos"), (1015, "videos"), (1016, "audio") };
            foreach (var (mid, folder) in captures)
            {
                var url = Urls(dir, mid).Single();
                Assert.True(File.Exists(Path.Combine(dir, "files", folder, url.url)), url.url);
                Assert.StartsWith("101-" + mid + "-", url.url);
                Assert.Equal((48.137, 11.575), (url.location.latitude, url.location.longitude));
                // The stored time has a two-digit year and must parse to within the last minute,
                // in local time.
                Assert.InRange(DateTime.ParseExact(url.location.time, "dd.MM.yy - HH:mm:ss", CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Contains("label: " + url.location.time + "\n", screen);
            }
            // With one capture in each of the three modules the page list shows Medien as
            // complete.
            Assert.Contains("label: ✓ Medien", phone.Execute("tap pages.png"));

            phone.Execute("tap Medien");
            foreach (var upload in new[] { "Neue Bilder hochladen", "Neue Videos hochladen", "Neue Aufnahmen hochladen" })
                phone.Execute("tap " + upload);
            // Waits until the phone's result file and the backend's record both show every capture
            // uploaded, since the checks below read both.
            WaitFor(() => captures.All(c => Urls(dir, c.Item1).Single().uploaded && ServerUrls(c.Item1).Any(u => (bool)u["uploaded"]!)));

            foreach (var (mid, folder) in captures)
            {
                var url = Urls(dir, mid).Single();
                // Uploaded files go to a folder named after the result id; web_url is the server
                // URL followed by that path, on the phone and in the backend record alike.
                string path = "wp-content/uploads/results/" + Result(dir).id + "/" + url.url;
                Assert.Equal(backend.Server.Url + "/" + path, url.web_url);
                Assert.True(File.Exists(backend.ServerFile(path)), path);
                Assert.Equal(url.web_url, (string)ServerUrls(mid)[0]["web_url"]!);
            }
            // Each of the three single-capture uploads shows 1/1 once.
            Assert.Equal(3, overlayTexts.Count(t => t == "1/1"));
        }

        // Three photos, the second uploaded before (its file is gone from the phone, so trying it
        // again would stop the chain): the others go "1/2", "2/2", then the result; a second run
        // has nothing left. Of three videos the second is stored with a folder, so no file name
        // matches it: it is skipped and the others are sent once each.
        [Fact]
        public void The_upload_chain_skips_uploaded_captures_sends_the_result_at_its_end_and_then_has_nothing_left()
        {
            string dir = Path.Combine(backend.Dir, "chain");
            var names = new[] { "101-1014-1.jpg", "101-1014-2.jpg", "101-1014-3.jpg" };
            // Only the entry at index 1 is flagged uploaded, with before as its web_url, so the
            // test can see it left as it was; its file is never written.
            var urls = names.Select((n, i) => new URLModel { url = n, uploaded = i == 1, web_url = i == 1 ? "before" : null, location = new PositionModel { time = "0" + i } }).ToList();
            var videos = new[] { "101-1015-1.mp4", "videos/101-1015-9.mp4", "101-1015-2.mp4" }.Select(n => new URLModel { url = n, location = new PositionModel { time = n } }).ToList();
            // Result id 40 decides the server folder the uploads land in.
            var phone = OpenMediaPage(dir, JsonConvert.SerializeObject(new ResultModel { id = 40, sid = 101, result = { new ResultElementModel { mid = 1014, l_urls = urls }, new ResultElementModel { mid = 1015, l_urls = videos } } }));
            File.WriteAllText(Path.Combine(dir, "files", "photos", names[0]), "a");
            File.WriteAllText(Path.Combine(dir, "files", "photos", names[2]), "c");
            File.WriteAllText(Path.Combine(dir, "files", "videos", videos[0].url), "v");
            File.WriteAllText(Path.Combine(dir, "files", "videos", videos[2].url), "w");
            overlayTexts.Clear();

            phone.Execute("tap Neue Bilder hochladen");
            // Three on the server: the two photos sent now plus the one already flagged, which
            // arrives with the result upload.
            WaitFor(() => ServerUrls(1014).Count(u => (bool)u["uploaded"]!) == 3);

            // The counter numbers only the photos still to send, 1/2 and 2/2, and the result
            // upload then shows its own text.
            Assert.Equal(new[] { "1/2", "2/2", "Upload läuft" }, overlayTexts);
            Assert.Equal(new[] { true, true, true }, Urls(dir, 1014).Select(u => u.uploaded));
            Assert.Equal("before", Urls(dir, 1014)[1].web_url);
            Assert.True(File.Exists(backend.ServerFile("wp-content/uploads/results/40/" + names[2])));
            // The skipped photo has no file on the server, so it was not sent again.
            Assert.False(File.Exists(backend.ServerFile("wp-content/uploads/results/40/" + names[1])));
            // A second tap finds nothing to send and shows an alert instead of an overlay.
            Assert.Contains("alert: Upload | Es sind bereits alle Daten hochgeladen.", phone.Execute("tap Neue Bilder hochladen"));

            phone.Execute("answer OK");
            overlayTexts.Clear();
            phone.Execute("tap Neue Videos hochladen");
            WaitFor(() => ServerUrls(1015).Count(u => (bool)u["uploaded"]!) == 2);
            // Video counters go by position among all three: the first shows 1/3, the skipped
            // second shows nothing and the third shows 3/3.
            Assert.Equal(new[] { "1/3", "3/3", "Upload läuft" }, overlayTexts);
            Assert.EndsWith("/40/" + videos[2].url, Urls(dir, 1015)[2].web_url);
        }

        // Offline the backend gives no upload path: the upload goes on to its end with its overlay
        // taken down, where sending the result tells of the missing network.
        [Fact]
        public void An_upload_that_fails_offline_takes_its_overlay_down()
        {
            string dir = Path.Combine(backend.Dir, "offline");
            var files = new[] { (1014, "photos", "101-1014-1.jpg", "Bilder"), (1015, "videos", "101-1015-1.mp4", "Videos"), (1016, "audio", "101-1016-1.wav", "Aufnahmen") };
            var result = new ResultModel { id = 41, sid = 101 };
            result.result.AddRange(files.Select(f => new ResultElementModel { mid = f.Item1, l_urls = { new URLModel { url = f.Item3, location = new PositionModel { time = "0" } } } }));
            var phone = OpenMediaPage(dir, JsonConvert.SerializeObject(result));

            // Offline on the phone also makes the backend refuse its connections, through the
            // delegate the fixture set when the phone started.
            phone.Execute("net none");
            foreach (var (_, folder, name, button) in files)
            {
                File.WriteAllText(Path.Combine(dir, "files", folder, name), "a");
                string screen = phone.Execute("tap Neue " + button + " hochladen");
                // No progress bar label may be left on screen once the upload has given up.
                Assert.DoesNotContain("progressbar_label", screen);
                Assert.Contains("alert: Netzwerk", screen);
                // Each network alert is answered so the next upload button can be tapped.
                phone.Execute("answer OK");
            }
            phone.Execute("net wifi");
        }

        [Fact]
        public void Deleting_a_capture_removes_its_file_and_its_result_entry()
        {
            string dir = Path.Combine(backend.Dir, "delete");
            var urls = new[] { "101-1014-1.jpg", "101-1014-2.jpg" }.Select((n, i) => new URLModel { url = n, location = new PositionModel { time = "01.02.24 - 10:0" + i + ":00" } }).ToList();
            // The video module gets a null capture list, which the recording below makes the page
            // go through.
            var phone = OpenMediaPage(dir, JsonConvert.SerializeObject(new ResultModel { sid = 101, result = { new ResultElementModel { mid = 1014, l_urls = urls }, new ResultElementModel { mid = 1015, l_urls = null } } }));
            foreach (var u in urls)
                File.WriteAllText(Path.Combine(dir, "files", "photos", u.url), "x");

            // A long press on a capture offers three actions in this order.
            Assert.Contains("  [Löschen] [Neue Aufnahme] [Hochladen]", phone.Execute("long 101-1014-1.jpg"));
            string screen = phone.Execute("answer Löschen");

            Assert.False(File.Exists(Path.Combine(dir, "files", "photos", "101-1014-1.jpg")));
            // The deleted capture disappears from the stored result as well, and the other one
            // stays.
            Assert.Equal(new[] { "101-1014-2.jpg" }, Urls(dir, 1014).Select(u => u.url));
            Assert.DoesNotContain("101-1014-1.jpg", screen);
            Assert.Contains("101-1014-2.jpg", screen);

            // A recording makes the page check its modules; the video entry has no list.
            phone.Execute("tap take");
            phone.Execute("tap take");
            Assert.DoesNotContain("[app error]", phone.Output);

            // With no result stored "Hochladen" has nothing to upload.
            File.Delete(Path.Combine(dir, "files", "result-101-0.txt"));
            // Hochladen is tried from three different tiles, and none of them may log an app
            // error.
            foreach (var tile in new[] { "101-1014-2.jpg", "Platzhalter.png", "mp3_128.png" })
            {
                phone.Execute("long " + tile);
                phone.Execute("answer Hochladen");
                Assert.DoesNotContain("[app error]", phone.Output);
            }
        }
    }
}
