/*
 * Tests sign in as anna by writing her credentials into AppProperties, with the settings file kept
 * under the test's own dir. They then start a phone and read the survey list from the "list:"
 * section of the screen. Two theories call Tools' filter functions directly on three fixed
 * surveys, whose categories come in four levels. The last test seeds survey files before the list
 * loads and checks which of them are stamped, unstamped or removed. Dispose sets the phone back to
 * wifi so an offline test does not carry over.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MasterApp.Tests
{
    // The survey list (MOLA): the list from the backend and offline from its file, the category
    // filters and the clean-up of surveys the backend dropped.
    [Collection("app statics")]
    public class SurveyListTests : IClassFixture<BackendFixture>, IDisposable
    {
        readonly BackendFixture backend;

        public SurveyListTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        public void Dispose()
        {
            // phone stays null when a test never started one.
            phone?.SetNet("wifi");
        }

        FormsHost.Phone? phone;

        // anna's login as the app stores it, in a phone with its data in dir.
        FormsHost.Phone StartAsAnna(string dir)
        {
            // The settings file path is pointed at dir before the properties are written.
            Plugin.Settings.CrossSettings.FilePath = Path.Combine(dir, "shared_prefs", "settings.json");
            AppProperties.UserName = "anna";
            AppProperties.UserPassword = "anna-pass-1";
            AppProperties.UserEmail = "anna@example.org";
            phone = new FormsHost.Phone();
            phone.SetNet("wifi");
            phone.Start(backend.Server.Url, dir);
            return phone;
        }

        /// <summary>
        /// Items takes the "  - " lines that directly follow the "list:" header.
        /// </summary>
        static string[] Items(string screen) => screen.Split('\n').SkipWhile(l => l != "list:").Skip(1).TakeWhile(l => l.StartsWith("  - ")).ToArray();

        [Fact]
        public void MOLA_lists_the_users_surveys_filters_them_and_shows_the_saved_list_offline()
        {
            var phone = StartAsAnna(Path.Combine(backend.Dir, "list"));
            var db = JObject.Parse(File.ReadAllText(Path.Combine(backend.Server.DataDir, "db.json")));
            // The expected titles are the surveys whose emails include anna, in db.json order.
            var titles = db["surveys"]!.Where(s => s["emails"]!.Any(e => (string?)e == "anna@example.org")).Select(s => (string)s["title"]!).ToList();

            string[] online = Items(phone.Execute("tap MOLA"));
            // Each item line is "image … | label: title | label: …", so field 1, minus its "label:
            // " prefix, is the title.
            Assert.Equal(titles, online.Select(l => l.Split(" | ")[1].Substring("label: ".Length)));
            Assert.Equal("  - image image: " + backend.Server.Url + "/wp-content/uploads/icons/kurs-elektrik.png | label: Grundkurs Elektrik | label: Einführung in die Elektrik | mit Fragen, Dateien und Medien", online[0]);

            // A sub category with every main category: its sub_1 picker keeps what those surveys use.
            string filtered = phone.Execute("pick category_sub " + Tools.getTranslatedCatItem("Mechanik", 1));
            Assert.Equal(new[] { "Hilfe", "Demo-Kurs" }, Items(filtered).Select(l => l.Split(" | ")[1].Substring("label: ".Length)));
            string sub1 = filtered.Split('\n').Single(l => l.StartsWith("picker category_sub_1:"));
            Assert.EndsWith(" | " + Tools.getTranslatedCatItem("Grundlagen", 2) + " | " + Tools.getTranslatedCatItem("Fortgeschritten", 2), sub1);

            // Offline the list comes from the saved file, under the same filter.
            phone.Execute("tap Home");
            phone.Execute("net none");
            // Offline, the list read from the saved file must equal the filtered online list line
            // for line.
            Assert.Equal(Items(filtered), Items(phone.Execute("tap MOLA")));
        }

        [Fact]
        public void The_category_pickers_are_shown_and_narrow_and_widen_the_list_on_screen()
        {
            var phone = StartAsAnna(Path.Combine(backend.Dir, "pickers"));
            int all = Items(phone.Execute("tap MOLA")).Length;

            // Technik narrows the list to three surveys and Mechanik to two. All brings back the
            // full count taken above.
            Assert.Equal(3, Items(phone.Execute("pick category_main " + Tools.getTranslatedCatItem("Technik", 0))).Length);
            Assert.Equal(2, Items(phone.Execute("pick category_sub " + Tools.getTranslatedCatItem("Mechanik", 1))).Length);
            Assert.Equal(all, Items(phone.Execute("pick category_main " + Resources.AppResource.All)).Length);
        }

        [Fact]
        public void MOLA_tells_a_user_whom_another_phone_logged_out()
        {
            var phone = StartAsAnna(Path.Combine(backend.Dir, "pushed"));
            // anna logs in from "other-phone", then DeviceID is cleared, so the next MOLA tap must
            // alert that she is logged in elsewhere.
            AppProperties.DeviceID = "other-phone";
            Assert.True(new RestService().userLogin().Result);
            AppProperties.DeviceID = "";

            string screen = phone.Execute("tap MOLA");
            new RestService().userLogin().Wait(); // anna back on this phone for the other tests
            Assert.Contains("alert: " + Resources.AppResource.Error + " | " + Resources.AppResource.Logged_in_other + "  [", screen);
        }

        /// <summary>
        /// The four arrays per survey are the category levels 1 to 4 that the type argument below
        /// selects. Level 4 may hold several categories.
        /// </summary>
        static readonly SurveyModel[] surveys =
        {
            new SurveyModel { id = 1, categories = new[] { new[] { "Technik" }, new[] { "Elektrik" }, new[] { "Grundlagen" }, new[] { "Theorie", "Praxis" } } },
            new SurveyModel { id = 2, categories = new[] { new[] { "Sicherheit" }, new[] { "Brandschutz" }, new[] { "Fortgeschritten" }, new[] { "Praxis" } } },
            new SurveyModel { id = 3, categories = new[] { new[] { "Technik" }, new[] { "Mechanik" }, new[] { "Grundlagen" }, new[] { "Theorie" } } },
        };

        [Theory]
        [InlineData("Technik", 1, "1,3")]
        [InlineData("Mechanik", 2, "3")]
        [InlineData("Grundlagen", 3, "1,3")]
        [InlineData("Praxis", 4, "1,2")]
        [InlineData("All", 1, "1,2,3")]
        [InlineData("Titel", 3, "1,2,3")]
        public void A_category_narrows_the_surveys_of_its_level_All_and_the_heading_narrow_nothing(string category, int type, string ids)
        {
            // Worked through: Technik at level 1 matches ids 1 and 3, and Praxis at level 4
            // matches 1 (Theorie, Praxis) and 2. Titel at level 3 matches no survey's category,
            // yet it returns all three, just as All does.
            var found = Tools.filterSurveysByCategory(surveys.ToList(), category == "All" ? Resources.AppResource.All : category, type);
            Assert.Equal(ids, string.Join(",", found.Select(s => s.id)));
        }

        [Theory]
        [InlineData("Technik", 2, "Titel,Elektrik,Mechanik")]
        [InlineData("Sicherheit", 2, "Titel,Brandschutz")]
        [InlineData("Mechanik", 3, "Titel,Grundlagen")]
        [InlineData("Fortgeschritten", 4, "Titel,Praxis")]
        public void A_lower_picker_keeps_the_heading_and_the_used_categories_under_the_chosen_one(string parent, int type, string expected)
        {
            // These are the picker rows for levels 2 to 4, each starting with the heading "Titel";
            // rows[type - 2] selects the one for type.
            string[][][] rows =
            {
                new[] { new[] { "Titel" }, new[] { "Elektrik" }, new[] { "Mechanik" }, new[] { "Brandschutz" }, new[] { "Hydraulik" } },
                new[] { new[] { "Titel" }, new[] { "Grundlagen" }, new[] { "Fortgeschritten" }, new[] { "Experten" } },
                new[] { new[] { "Titel" }, new[] { "Theorie" }, new[] { "Praxis" }, new[] { "Simulation" } },
            };
            var available = Tools.filterCategories(surveys.ToList(), rows[type - 2], type - 1);
            // Example for Technik, type 2: surveys 1 and 3 give Elektrik and Mechanik. Brandschutz
            // belongs only to survey 2, under Sicherheit, and no survey uses Hydraulik, so the
            // result is "Titel,Elektrik,Mechanik".
            var kept = Tools.filterSubCategoriesByMainCategory(available, surveys.ToList(), parent, type, type - 1);
            Assert.Equal(expected, string.Join(",", kept));
        }

        [Fact]
        public void A_dropped_survey_is_stamped_deleted_after_the_span_and_unstamped_when_it_comes_back()
        {
            string dir = Path.Combine(backend.Dir, "dropped");
            // files is dir/files; its inner files folder holds the survey documents.
            string files = Directory.CreateDirectory(Path.Combine(dir, "files", "files")).Parent!.FullName;
            void Save(int id, DateTime deleted) => File.WriteAllText(Path.Combine(files, "survey-" + id + ".txt"), JsonConvert.SerializeObject(new SurveyModel { id = id, deletedLocally = deleted }));
            DateTime Stamp(int id) => JsonConvert.DeserializeObject<SurveyModel>(File.ReadAllText(Path.Combine(files, "survey-" + id + ".txt")))!.deletedLocally;
            // 998 has no stamp, 999 was stamped ten minutes beyond Constants.deletionTimespanDays,
            // and 104 was stamped a day ago.
            Save(998, DateTime.MinValue);
            Save(999, DateTime.Now.AddDays(-Constants.deletionTimespanDays).AddMinutes(-10));
            Save(104, DateTime.Now.AddDays(-1));
            // result, moduleProps and document files for 999, plus one document for 998, all of
            // which should go or stay with their survey.
            foreach (string name in new[] { "result-999-0.txt", "moduleProps-999.txt", "files/999-5-doc.pdf", "files/998-5-doc.pdf" })
                File.WriteAllText(Path.Combine(files, name), "");

            StartAsAnna(dir).Execute("tap MOLA");

            // 998 gets stamped now and keeps its document. Every file with 999 in its name is
            // removed, and 104 returns to DateTime.MinValue.
            Assert.InRange(Stamp(998), DateTime.Now.AddMinutes(-5), DateTime.Now);
            Assert.True(File.Exists(Path.Combine(files, "files", "998-5-doc.pdf")));
            Assert.Empty(Directory.GetFiles(files, "*999*", SearchOption.AllDirectories));
            Assert.Equal(DateTime.MinValue, Stamp(104));
        }
    }
}
