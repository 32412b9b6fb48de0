/*
 * Starts a phone on the shared backend, then compares the app_menu titles in db.json, in order,
 * with the tile labels listed under "list mainContent:" on the start page.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MasterApp.Tests
{
    // The start job through the app as a user sees it: FormsHost's phone with the in-process backend.
    [Collection("app statics")]
    public class StartTests : IClassFixture<BackendFixture>
    {
        readonly BackendFixture backend;

        public StartTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void Home_page_shows_the_backends_menu_entries_once_loaded()
        {
            var phone = backend.StartPhone("phone");

            var db = JObject.Parse(File.ReadAllText(Path.Combine(backend.Server.DataDir, "db.json")));
            var entries = db["menus"]!["app_menu"]!.Select(e => e["title"]!.ToString()).ToList();
            var screen = phone.Screen().Split('\n');
            // Tiles are the "  - " lines right after the list header, each cut to the text after
            // its last "TextLabel: ".
            var tiles = screen.SkipWhile(l => l != "list mainContent:").Skip(1).TakeWhile(l => l.StartsWith("  - "))
                .Select(l => l.Substring(l.LastIndexOf("TextLabel: ") + "TextLabel: ".Length).Trim()).ToList();

            Assert.StartsWith("== MasterAppPage ==", screen[0]);
            Assert.Equal(entries, tiles);
            // The screen is split into lines here, so only a line that is exactly "busy" fails the
            // test.
            Assert.DoesNotContain("busy", screen);
        }
    }
}
