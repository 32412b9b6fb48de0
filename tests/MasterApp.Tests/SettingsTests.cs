/*
 * Each test builds its own BackendFixture, starts a phone on the Settings page, and drives the
 * Username and Password fields and the Save and Logout buttons. The checks read three things: the
 * alert text the phone returns, the AppProperties values the app writes, and the backend's db.json
 * read straight from its data directory. Every alert is answered before the next step.
 */
using System.IO;
using System.Linq;
using MasterApp.Resources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MasterApp.Tests
{
    // Log in and out on the Settings page, as a user does it on FormsHost's phone; each test with a
    // fresh backend, since the backend keeps the device each user last logged in with.
    [Collection("app statics")]
    public class SettingsTests
    {
        /// <summary>
        /// The trailing "  [" pins the end of the message, so a longer message that begins with the
        /// same words does not match.
        /// </summary>
        static string Alert(string title, string message) => "alert: " + title + " | " + message + "  [";

        static FormsHost.Phone Start(BackendFixture backend)
        {
            var phone = backend.StartPhone("phone");
            phone.Execute("tap Settings");
            return phone;
        }

        static string Save(FormsHost.Phone phone, string user, string password)
        {
            phone.Execute("type Username " + user);
            phone.Execute("type Password " + password);
            return phone.Execute("tap SaveButton");
        }

        /// <summary>
        /// db.json is read anew on each call, so it reflects the backend's writes since the last
        /// call.
        /// </summary>
        static JObject Db(BackendFixture backend) => JObject.Parse(File.ReadAllText(Path.Combine(backend.Server.DataDir, "db.json")));

        [Fact]
        public void Login_stores_the_backends_user_values_and_home_shows_the_users_menu()
        {
            using var backend = new BackendFixture();
            var phone = Start(backend);

            Assert.Contains(Alert(AppResource.Login, AppResource.Login_success), Save(phone, "admin", "admin-pass-1"));
            phone.Execute("answer " + AppResource.OK);
            // The device id from the first login is kept here, because the second save further
            // down must leave it unchanged.
            string deviceID = AppProperties.DeviceID;
            var user = Db(backend)["users"]!.First(u => (string)u["login"]! == "admin");
            // Email, id, groups and menu name must equal the backend's admin record, and
            // UserIsAdmin must be true.
            Assert.Equal(((string)user["email"]!, user["id"]!.ToString(), true, (string)user["groups"]!, (string)user["menu"]!),
                (AppProperties.UserEmail, AppProperties.UserID, AppProperties.UserIsAdmin, AppProperties.UserGroups, AppProperties.MainMenuName));
            Assert.NotEqual("", deviceID);

            // This saves a second time with the fields unchanged; the device id must still match
            // the one from the first login.
            phone.Execute("tap SaveButton");
            phone.Execute("answer " + AppResource.OK);
            string home = phone.Execute("tap Home");

            Assert.Equal(deviceID, AppProperties.DeviceID);
            // Every title in the backend menu named by the user's menu field must show up as a
            // TextLabel on the home page.
            Assert.All(Db(backend)["menus"]![(string)user["menu"]!]!, e => Assert.Contains("TextLabel: " + e["title"], home));
        }

        [Fact]
        public void A_wrong_password_shows_the_failure_and_clears_the_stored_user()
        {
            using var backend = new BackendFixture();
            var phone = Start(backend);
            Save(phone, "admin", "admin-pass-1");
            phone.Execute("answer " + AppResource.OK);

            Assert.Contains(Alert(AppResource.Login, AppResource.Login_failed), Save(phone, "admin", "wrong"));
            phone.Execute("answer " + AppResource.OK);

            // After a failed login, every user value is empty and the main menu falls back to
            // Constants.WP_Menu_Name.
            Assert.Equal(("", "", "", "", "", Constants.WP_Menu_Name), (AppProperties.UserName, AppProperties.UserPassword, AppProperties.UserEmail, AppProperties.UserID, AppProperties.UserGroups, AppProperties.MainMenuName));
            Assert.False(AppProperties.UserIsAdmin || AppProperties.UserDoesNotLogout);
        }

        // anna logged in on another device, then this phone started.
        static FormsHost.Phone StartWithAnnaOnAnotherDevice(BackendFixture backend)
        {
            // anna logs in straight through RestService with the device id "other-device", which
            // the backend records under devices["7"], her user id.
            AppProperties.UserName = "anna";
            AppProperties.UserPassword = "anna-pass-1";
            AppProperties.DeviceID = "other-device";
            Assert.True(new RestService().userLogin().Result);
            return Start(backend);
        }

        [Fact]
        public void Logged_in_on_another_device_warns_abort_stops_and_ok_goes_on()
        {
            using var backend = new BackendFixture();
            var phone = StartWithAnnaOnAnotherDevice(backend);
            string warning = Alert(AppResource.Login, AppResource.Already_LoggedIn_Warning);

            Assert.Contains(warning, Save(phone, "anna", "anna-pass-1"));
            // Abort leaves UserID empty and the backend still holds "other-device" for user 7.
            phone.Execute("answer " + AppResource.Abort);
            Assert.Equal(("", "other-device"), (AppProperties.UserID, (string)Db(backend)["devices"]!["7"]!));

            // Tapping Save again brings the warning back. Answering OK finishes the login, and the
            // backend then stores this phone's DeviceID for user 7.
            Assert.Contains(warning, phone.Execute("tap SaveButton"));
            Assert.Contains(Alert(AppResource.Login, AppResource.Login_success), phone.Execute("answer " + AppResource.OK));
            Assert.Equal(("7", AppProperties.DeviceID), (AppProperties.UserID, (string)Db(backend)["devices"]!["7"]!));
        }

        [Fact]
        public void After_an_admin_login_the_next_user_still_gets_the_other_device_warning()
        {
            using var backend = new BackendFixture();
            var phone = StartWithAnnaOnAnotherDevice(backend);
            // An admin login in between must not use up the warning that anna gets next.
            Save(phone, "admin", "admin-pass-1");
            phone.Execute("answer " + AppResource.OK);

            Assert.Contains(Alert(AppResource.Login, AppResource.Already_LoggedIn_Warning), Save(phone, "anna", "anna-pass-1"));
        }

        [Fact]
        public void Offline_nothing_is_sent_and_a_logout_tried_offline_does_not_turn_the_next_login_into_one()
        {
            using var backend = new BackendFixture();
            var phone = Start(backend);
            // With "net none" a save shows the network alert and devices["7"] never appears; the
            // ?. in the check allows for a missing devices object.
            phone.Execute("net none");
            string offline = Alert(AppResource.Network, AppResource.Err_no_login_possible);

            Assert.Contains(offline, Save(phone, "anna", "anna-pass-1"));
            phone.Execute("answer " + AppResource.OK);
            Assert.Null(Db(backend)["devices"]?["7"]);
            Assert.Contains(offline, phone.Execute("tap LogoutButton"));
            phone.Execute("answer " + AppResource.OK);
            // Back on wifi, the next save must report a successful login, not act as the logout
            // tried while offline.
            phone.Execute("net wifi");

            Assert.Contains(Alert(AppResource.Login, AppResource.Login_success), Save(phone, "anna", "anna-pass-1"));
        }
    }
}
