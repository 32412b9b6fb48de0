/*
 * Tests open surveys from anna's list on a 1024×768 screen and read SurvPage's screen text. A
 * refused command returns text starting with "!". Answers land in result-101-0.txt under the
 * phone's files folder and are read back as ResultModel. Timed sections use a start date kept
 * either in AppProperties.CourseTimings or on the backend. The last test builds a SurveyModel in
 * memory and checks the arrays it derives once pages and modules are hidden.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MasterApp.@static.Models;
using Newtonsoft.Json;
using Xunit;

namespace MasterApp.Tests
{
    // The survey page (SurvPage) through FormsHost's phone with the in-process backend.
    [Collection("app statics")]
    public class SurveyPageTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;

        public SurveyPageTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        // anna logged in (a second answer for the notice that her account was on another phone),
        // on the survey list of a wide screen.
        FormsHost.Phone StartPhone(string name)
        {
            var phone = backend.StartPhoneAsAnna(name);
            foreach (var command in new[] { "size 1024 768", "tap MOLA" })
                phone.Execute(command);
            return phone;
        }

        static string[] Lines(string screen, string start) => screen.Split('\n').Where(l => l.StartsWith(start)).ToArray();

        [Fact]
        public void Opening_a_survey_shows_its_sections_the_icons_and_modules_of_its_first_page_without_hidden_ones()
        {
            var phone = StartPhone("open");
            // First its stored copy with a first section without pages, offline: the pages are built all the same.
            var stored = new RestService().getSurveyByID(101, false).Result;
            stored.page_sections = new[] { 1, 1, 1, 1, 1 };
            new FileHelpers().saveSurveyToFile(stored);
            phone.Execute("net none");
            // The screens are, in order: open the survey, type a search, run it, open section
            // Praxis, and open page 2.
            var screens = new[] { "tap Grundkurs Elektrik", "type autoComplete Name", "tap searchButton", "tap Praxis", "tap seite-2.png" }.Select(phone.Execute).ToArray();
            phone.Execute("net wifi");
            Assert.All(screens, s => Assert.StartsWith("== SurvPage ==", s));
            Assert.DoesNotContain("busy", screens[0]);
            Assert.Contains("label moduleTitle: Ihr Name", screens[2]);
            Assert.Contains("label moduleTitle: Spannung", screens[4]);
            phone.Execute("back");

            // Back online, the survey is opened again and must show its two sections and only the
            // visible modules of page 1.
            var screen = phone.Execute("tap Grundkurs Elektrik");

            Assert.StartsWith("== SurvPage ==\nlabel title: Grundkurs Elektrik\n", screen);
            Assert.Equal(new[] { "label Title: Einführung", "label Title: Praxis" }, Lines(screen, "label Title: "));
            Assert.Equal(new[] { "seite-1.png", "seite-2.png" }, Lines(screen, "image icon: ").Select(Path.GetFileName));
            // Substring(19) drops the 19 characters of "label moduleTitle: ".
            Assert.Equal(new[] { "Willkommen", "Sicherheitshinweise gelesen", "Elektrik-Wiki" }, Lines(screen, "label moduleTitle: ").Select(l => l.Substring(19)));
            Assert.Contains("switch switchToggle: off", screen);

            // Under 640 the lists come first; a page icon opens the page over them, the back arrow returns.
            phone.Execute("size 400 800");
            screen = phone.Execute("tap seite-2.png");
            Assert.Contains("label moduleTitle: Spannung", screen);
            Assert.DoesNotContain("label Title: Einführung", screen);
            Assert.Contains("label Title: Einführung", phone.Execute("tap arrow_back.png"));
        }

        // Page "Fragen" of survey 101: text_short, text_long (answered beforehand), single_choice 1007,
        // multiple_choice 1008 (1 to 2 answers); the page is complete when all of them are answered.
        [Theory]
        [InlineData("type textInput Max;tap 230 V;tap Kupfer;tap Aluminium", "2", "1|3", "Kupfer|Aluminium", true)]
        [InlineData("tap 230 V;tap Kupfer", "2", "1", "Kupfer", false)]
        [InlineData("type textInput Max;tap 230 V;tap 230 V;tap Kupfer", "", "1", "Kupfer", false)]
        [InlineData("type textInput Max;tap 400 V;tap Kupfer;tap Gummi;tap Aluminium", "3", "1|2|3", "Kupfer|Gummi|Aluminium", false)]
        [InlineData("type textInput Max;tap 110 V;tap Kupfer;tap Kupfer", "1", "", "", false)]
        [InlineData("type textInput Max;tap 110 V;tap Kupfer;tap Kupfer;tap Gummi", "1", "2", "Gummi", true)]
        // Offline with the result file gone once the page is shown: the first answer (text, long text,
        // single, multiple choice, switch) starts the file.
        [InlineData("net none;type textInput Max;type textInput#2 Viel;tap 230 V;tap Kupfer", "2", "1", "Kupfer", true)]
        [InlineData("net none;type textInput#2 Viel;tap 400 V;tap Gummi", "3", "2", "Gummi", false)]
        [InlineData("net none;tap 110 V;type textInput#2 Viel;tap Glas", "1", "4", "Glas", false)]
        [InlineData("net none;tap Aluminium;type textInput#2 Viel;tap 230 V", "2", "3", "Aluminium", false)]
        [InlineData("net none;tap seite-1.png;tap switchToggle;tap seite-2.png;type textInput#2 Viel;tap 230 V;tap Kupfer", "2", "1", "Kupfer", false)]
        public void Answers_are_stored_in_the_result_file_shown_again_and_decide_the_page_completion(string commands, string single, string multiple, string multipleTexts, bool complete)
        {
            // A fresh name gives each row its own phone dir and result file.
            string name = "answers-" + Guid.NewGuid().ToString("N");
            var phone = StartPhone(name);
            string resultFile = Path.Combine(backend.Dir, name, "files", "result-101-0.txt");
            // The result is seeded with the text_long module 1006 answered "Viel".
            File.WriteAllText(resultFile, "{\"sid\":101,\"result\":[{\"mid\":1006,\"value\":\"Viel\"}]}");
            phone.Execute("tap Grundkurs Elektrik");
            phone.Execute("tap seite-2.png");
            // The file is deleted only after page 2 is shown, so the first answer given offline
            // must create it.
            if (commands.StartsWith("net none"))
                File.Delete(resultFile);

            // Commands run in order, and any whose screen starts with "!" is collected.
            var refused = commands.Split(';').Where(command => phone.Execute(command).StartsWith("!")).ToArray();
            phone.Execute("net wifi");
            Assert.Empty(refused);

            Assert.Equal(101, JsonConvert.DeserializeObject<ResultModel>(File.ReadAllText(resultFile))!.sid);
            Func<int, ResultElementModel> stored = mid => JsonConvert.DeserializeObject<ResultModel>(File.ReadAllText(resultFile))!.result.Single(r => r.mid == mid);
            // Single choice stores 110 V, 230 V and 400 V as 1, 2 and 3. Multiple choice joins
            // indices with "|": Kupfer 1, Gummi 2, Aluminium 3, Glas 4. Tapping an answer twice
            // clears it, as in rows 3 and 5. Three answers are stored but leave the page
            // incomplete.
            Assert.Equal(single, stored(1007).value);
            Assert.Equal(multiple, stored(1008).value);
            Assert.Equal(multipleTexts, stored(1008).value_text);
            // In the pages list, a complete page is prefixed with "✓ ".
            Assert.Contains("label: " + (complete ? "✓ " : "") + "Fragen\n", phone.Execute("tap pages.png"));

            phone.Execute("back");
            phone.Execute("tap Grundkurs Elektrik");
            var screen = phone.Execute("tap seite-2.png");
            // Reopening the survey must show the stored text answers in their fields.
            Assert.Contains("entry textInput: " + (commands.Contains("Max") ? "Max" : "") + "\n", screen);
            Assert.Contains("editor textInput: Viel\n", screen);
            // The single choice comes back selected: tapping its row again clears it.
            phone.Execute("tap 230 V");
            // Because 230 V was selected, tapping it clears the value to ""; otherwise it becomes
            // "2".
            Assert.Equal(single == "2" ? "" : "2", stored(1007).value);
        }

        // With no result file and offline, the result stays unloaded while the pages are built.
        [Fact]
        public void A_course_opened_before_its_result_is_loaded_shows_its_single_choice()
        {
            var phone = StartPhone("no-result");
            phone.Execute("tap Grundkurs Elektrik");
            phone.Execute("back");
            // The result file is removed after a first opening, so the offline opening below has
            // no result to load.
            File.Delete(Path.Combine(backend.Dir, "no-result", "files", "result-101-0.txt"));
            phone.Execute("net none");

            phone.Execute("tap Grundkurs Elektrik");
            // The output is captured before the page is shown; it must hold no "[app error]".
            string output = phone.Output, screen = phone.Execute("tap seite-2.png");
            phone.Execute("net wifi");

            Assert.DoesNotContain("[app error]", output);
            Assert.Contains("label: 230 V", screen);
        }

        // The name typed on page "Fragen" is changed in the search results, then changed there
        // again while a photo is uploaded (which saves all pages).
        [Fact]
        public void An_answer_changed_in_the_search_results_is_shown_and_kept_on_its_page()
        {
            var phone = StartPhone("search-answer");
            File.WriteAllBytes(Path.Combine(backend.Dir, "search.jpg"), new byte[] { 0xFF, 0xD8, 1 });
            // Anna is typed on page Fragen, found through search as Name, and changed to Berta
            // there; page Fragen must then show Berta.
            foreach (var command in new[] { "tap Grundkurs Elektrik", "tap seite-2.png", "type textInput Anna", "type autoComplete nam", "tap Name", "type textInput Berta", "tap pages.png" })
                phone.Execute(command);
            Assert.Contains("entry textInput: Berta\n", phone.Execute("tap Fragen"));

            foreach (var command in new[] { "type autoComplete nam", "tap Name", "type textInput Carla", "type autoComplete Foto", "tap searchButton",
                "camera " + Path.Combine(backend.Dir, "search.jpg"), "tap Foto.png", "tap Neue Bilder hochladen" })
                phone.Execute(command);

            var result = JsonConvert.DeserializeObject<ResultModel>(File.ReadAllText(Path.Combine(backend.Dir, "search-answer", "files", "result-101-0.txt")))!;
            // After the upload, module 1005 holds Carla, the last value typed in the search
            // results.
            Assert.Equal("Carla", result.result.Single(r => r.mid == 1005).value);
        }

        [Fact]
        public void A_page_icon_tapped_after_the_pages_list_shows_its_page()
        {
            var phone = StartPhone("icon-after-list");
            phone.Execute("tap Grundkurs Elektrik");
            phone.Execute("tap pages.png");

            Assert.Contains("label moduleTitle: Willkommen", phone.Execute("tap icon#1"));
        }

        // Survey 102: section 2 is released 2 minutes after the course start, section 3 a day after that.
        [Theory]
        [InlineData("phone", 1, "Woche 1")]
        [InlineData("phone", 3, "Woche 1|Woche 2")]
        [InlineData("backend", 3 * 1440, "Woche 1|Woche 2|Woche 3")]
        [InlineData("offline", 3 * 1440, "Woche 1|Woche 2|Woche 3")]
        public void A_timed_section_is_shown_and_searched_only_after_its_release_time_from_the_course_start(string keptOn, int minutesAgo, string released)
        {
            var phone = StartPhone("timing-" + keptOn + minutesAgo);
            // The start date is written in the German short date-and-time format.
            var start = new SurveyTimingModel { uid = 7, sid = 102, start_date = DateTime.Now.AddMinutes(-minutesAgo).ToString("g", new CultureInfo("de-DE")) };
            if (keptOn == "phone")
                AppProperties.CourseTimings = JsonConvert.SerializeObject(new List<SurveyTimingModel> { start });
            else
                new RestService().setSurveyStartDate(start, true).Wait();
            // offline: the course stored on the phone, opened first in offline mode on a mobile network.
            if (keptOn == "offline")
            {
                new FileHelpers().saveSurveyToFile(new RestService().getSurveyByID(102, false).Result);
                // On a mobile network the Yes answer after Home switches to offline mode, so MOLA
                // opens the stored copy.
                foreach (var command in new[] { "net cellular", "tap Home", "answer Yes", "tap MOLA" })
                    phone.Execute(command);
            }

            var screen = phone.Execute("tap Brandschutz im Betrieb");
            phone.Execute("net wifi");

            Assert.Equal(released.Split('|').Select(s => "label Title: " + s), Lines(screen, "label Title: "));
            // The search suggests Sammelplatz only when Woche 3 is released.
            Assert.Equal(released.Contains("Woche 3"), phone.Execute("type autoComplete Sammel").Contains("suggestion: Sammelplatz"));
            // However the start was kept, CourseTimings ends with exactly one entry carrying that
            // start date.
            Assert.Equal(start.start_date, JsonConvert.DeserializeObject<List<SurveyTimingModel>>(AppProperties.CourseTimings)!.Single().start_date);
        }

        [Fact]
        public void Survey_arrays_leave_out_a_hidden_page_and_hidden_modules()
        {
            // Page p2 and module 4 are hidden.
            var survey = new SurveyModel
            {
                section_names = new[] { "A", "B" },
                page_names = new[] { "p1", "p2", "p3", "p4" },
                pages_hidden = new[] { 0, 1, 0, 0 },
                page_sections = new[] { 0, 0, 1, 1 },
                page_icons = new[] { "i1", "i2", "i3", "i4" },
                modules = new List<ModuleModel>
                {
                    new ModuleModel { id = 1, page = 1 },
                    new ModuleModel { id = 2, page = 2 },
                    new ModuleModel { id = 3, page = 3 },
                    new ModuleModel { id = 4, page = 3, hidden = 1 },
                    new ModuleModel { id = 5, page = 4 },
                },
            };

            // Hiding p2 leaves three pages. getModulesArray gives modules 1, 3 and 4, and 5, and
            // it keeps module 4 even though it is hidden.
            Assert.Equal(new[] { "p1", "p3", "p4" }, survey.page_names_array);
            Assert.Equal(3, survey.num_pages);
            Assert.Equal(new[] { new[] { 1 }, new[] { 3, 4 }, new[] { 5 } }, survey.getModulesArray().Select(p => p.Select(m => m.id).ToArray()));
            // The page numbers renumber from 0 after the hidden page is dropped: section A holds
            // p1 and section B holds p3 and p4.
            Assert.Equal(new[] { "0 p1 i1", "1 p3 i3,2 p4 i4" }, survey.createSectionPageArray().Select(s => string.Join(",", s.Select(p => p.page + " " + p.title + " " + p.icon))));
            // Per page, the section model array drops hidden module 4, giving 1, 3 and 5.
            Assert.Equal(new[] { new[] { 1 }, new[] { 3 }, new[] { 5 } }, survey.createSectionPageModelArray().SelectMany(s => s).Select(p => p.Select(m => m.id).ToArray()));
        }
    }
}
