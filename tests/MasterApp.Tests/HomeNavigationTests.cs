/*
 * Checks where the home page's entries lead, reading the screen dump, whose first line names the
 * page on top, and the phone's output log for actions outside the app such as the external
 * browser. Each test starts a phone in its own folder on the shared fixture. Tests that change
 * device-wide state, the culture or the connection type, restore it in finally so later tests of
 * the collection start from the same state.
 */
using System.Globalization;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Multilingual;
using Xunit;

namespace MasterApp.Tests
{
    // The home page's navigation through FormsHost's phone with the in-process backend.
    [Collection("app statics")]
    public class HomeNavigationTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;

        public HomeNavigationTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void Menu_tile_opens_the_web_view_with_its_title_and_the_app_parameters()
        {
            var phone = backend.StartPhone("tile");

            var screen = phone.Execute("tap Neuigkeiten");

            Assert.StartsWith("== WebViewPage ==", screen);
            Assert.Contains("label title: Neuigkeiten", screen);
            // This tile's url gets hide_header_footer=1 ahead of source=app.
            Assert.Contains("web: " + backend.Server.Url + "/news/?hide_header_footer=1&source=app (loaded)", screen);
            // closeButton leaves the web view and returns to the home page.
            Assert.StartsWith("== MasterAppPage ==", phone.Execute("tap closeButton"));

            // An entry that opens in a new window goes to the external browser; no page is pushed.
            Assert.StartsWith("== MasterAppPage ==", phone.Execute("tap Hersteller"));
            Assert.Contains("[browser] " + backend.Server.Url + "/seite/hersteller/", phone.Output);
            // An entry that shows the site's header and footer gets no hide parameter.
            Assert.Contains("web: " + backend.Server.Url + "/feedback/?source=app (loaded)", phone.Execute("tap Ihre Meinung"));
        }

        [Theory]
        [InlineData("de-AT", "ImprintPage_de", "Datenschutzerklärung")]
        [InlineData("es-ES", "ImprintPage_es", "Protección de datos")]
        [InlineData("fr-FR", "ImprintPage", "Data protection")]
        public void Datenschutz_opens_the_imprint_page_of_the_device_culture(string culture, string page, string title)
        {
            var device = CrossMultilingual.Current.DeviceCultureInfo;
            // Sets the plugin's device culture and the default UI culture together; fr-FR expects
            // the plain ImprintPage with English titles, the page used for a culture that has none
            // of its own.
            CrossMultilingual.Current.DeviceCultureInfo = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
            try
            {
                var screen = backend.StartPhone("imprint-" + culture).Execute("tap PrivacyTitle");

                // The dump has to begin with the page name and then the title label line.
                Assert.StartsWith("== " + page + " ==\nlabel title: " + title + "\n", screen);
            }
            finally
            {
                CrossMultilingual.Current.DeviceCultureInfo = device;
                // Set back to null rather than to a saved value, so new threads use the system
                // culture again.
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }

        [Fact]
        public void Back_key_goes_one_step_up_from_survey_list_and_web_view()
        {
            var phone = backend.StartPhone("back");
            foreach (var command in new[] { "tap Settings", "type Username anna", "type Password anna-pass-1", "tap SaveButton", "answer OK", "tap Home", "tap MOLA", "tap Hilfe" })
                phone.Execute(command);

            // From a survey the back key goes to the survey list, and from there to the home page.
            Assert.StartsWith("== SurveysPage", phone.Execute("back"));
            Assert.StartsWith("== MasterAppPage", phone.Execute("back"));
            phone.Execute("tap videoportal_icon_144.png");
            phone.Execute("tap Einführungsvideo");
            // In a web view the back key goes back in its history, here from the video to the
            // video portal page, instead of closing the view.
            Assert.Contains("web: " + backend.Server.Url + "/videoportal/", phone.Execute("back"));
            phone.Execute("tap closeButton");
            phone.Execute("back");
            // Back on the home page has nowhere to go, and the host logs that.
            Assert.Contains("back at the root", phone.Output);
        }

        [Fact]
        public void Back_from_settings_and_privacy_shows_home_usable_after_the_course_list()
        {
            var phone = backend.StartPhone("overlay");
            foreach (var target in new[] { "Settings", "PrivacyTitle" })
            {
                // Without a login MOLA raises an alert, answered here before Settings or the
                // privacy page is opened; back from either must show home without the busy line.
                phone.Execute("tap MOLA");
                phone.Execute("answer OK");
                phone.Execute("tap " + target);
                string home = phone.Execute("back");
                Assert.StartsWith("== MasterAppPage ==", home);
                Assert.DoesNotContain("\nbusy\n", home);
            }
        }

        [Fact]
        public void A_module_web_view_opened_after_a_menu_web_view_goes_back_to_its_course()
        {
            var phone = backend.StartPhoneAsAnna("webviews");
            // A menu web view is opened and closed first; the module's web view opened afterwards
            // must still lead back to the course page.
            foreach (var command in new[] { "size 1280 800", "tap videoportal_icon_144.png", "tap closeButton", "tap MOLA", "tap Grundkurs Elektrik", "tap Praxis", "tap Lernmodul", "tap Lernmodul" })
                phone.Execute(command);

            Assert.StartsWith("== SurvPage", phone.Execute("tap backButton"));
        }

        [Fact]
        public void A_desktop_connection_is_not_hinted_as_slow()
        {
            var phone = backend.StartPhone("desktop");
            // Desktop is expected to count as a fast connection: Settings opened twice, with back
            // between, must show no sheet either time.
            CrossConnectivity.SetConnectionTypes(ConnectionType.Desktop);
            try
            {
                foreach (var command in new[] { "tap Settings", "back", "tap Settings" })
                    Assert.DoesNotContain("\nsheet: ", phone.Execute(command));
            }
            finally
            {
                // Returns the host to wifi for the tests that follow.
                phone.SetNet("wifi");
            }
        }
    }
}
