// Stands in for the app's web site backend: the REST plugin's endpoints that the app's RestService
// calls (ConstantsCommon WP_RestUrl / WP_TriRESTUrl + WP_Endpoint_*). Every endpoint takes a POST
// with a JSON object; a body {"data": "..."} carries that object encoded (Codec, the shared
// encodeString), and then the answer is encoded too. A user is named by "user" or, encoded, by
// "user_enc". Answers are JSON objects with "error": none | wrongPassword | unknownUser |
// tokenDoesntMatch | notFound, and what was asked for. The survey list goes by "email"
// (and "type", 0 for all); a survey by "id" to anyone: the access check is its own call
// (check_user_access), which the app makes when a code asks for it: the e-mails the survey names,
// all when it is a demo, and with "install" 1 (an app link) whoever gives its access password
// ("survey_password"), if any.
// Endpoint names ending in A (or ATest) need the bearer token in the Authorization header; names
// with Test / login_test take part in the device test: their login registers the device ID, and
// their survey loads refuse another device than the registered one (tokenDoesntMatch).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace WpServer
{
    static class Api
    {
        const string Wp = "/wp-json/wp/v2/";
        const string Tri = "/wp-json/tri/v1/";

        class Call
        {
            public Store Store;
            public string Endpoint;
            public JsonObject Data;

            public bool LoginTest => Endpoint.Contains("Test") || Endpoint.Contains("login_test");

            public JsonObject User
            {
                get
                {
                    string name = Data["user_enc"] != null ? Codec.Decode((string)Data["user_enc"], Store.Key) : (string)Data["user"];
                    return Store.Db["users"].AsArray().Select(u => u.AsObject()).FirstOrDefault(u =>
                        string.Equals((string)u["login"], name, StringComparison.OrdinalIgnoreCase) || string.Equals((string)u["email"], name, StringComparison.OrdinalIgnoreCase));
                }
            }

            public int Uid => User == null ? 0 : (int)User["id"];

            // The device test: another device than the one registered at the user's last login.
            public bool OtherDevice()
            {
                var registered = Store.Table("devices")[Uid.ToString()];
                return registered != null && (string)registered != (string)Data["device_id"];
            }
        }

        public static void Map(WebApplication app, Store store)
        {
            foreach (string name in new[] { "menus/items", "menus/itemsEnc", "menus/itemsEncA" })
            {
                Post(app, store, Wp, name, Menu);
            }
            foreach (string name in new[] { "user/loggedin", "user/loggedinEnc", "user/loggedinEncA", "user/loggedinEncTest", "user/loggedinEncATest" })
            {
                Post(app, store, Wp, name, Login);
            }
            foreach (string name in new[] { "get_surveys_by_email", "get_surveys_by_email_install", "get_surveys_by_email_installA", "get_surveys_by_email_install_login_test", "get_surveys_by_email_install_login_testA" })
            {
                Post(app, store, Tri, name, SurveysByMail);
            }
            foreach (string name in new[] { "get_survey_by_id", "get_survey_by_idA", "get_survey_by_id_login_test", "get_survey_by_id_login_testA" })
            {
                Post(app, store, Tri, name, SurveyById);
            }
            Post(app, store, Tri, "check_user_access", c => Ok("access", Survey(c) != null && Allowed(c, Survey(c))));
            Post(app, store, Tri, "get_result", GetResult);
            Post(app, store, Tri, "upload_result", UploadResult);
            Post(app, store, Tri, "get_download_path", DownloadPath);
            Post(app, store, Tri, "test_different_device_ids", c => Ok("different", c.OtherDevice()));
            Post(app, store, Tri, "set_survey_start_date", StartDate);
        }

        static void Post(WebApplication app, Store store, string prefix, string endpoint, Func<Call, JsonObject> handler)
        {
            app.MapPost(prefix + endpoint, async (HttpRequest request) =>
            {
                var data = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()).AsObject();
                bool encoded = data["data"] != null;
                if (encoded)
                {
                    data = JsonNode.Parse(Codec.Decode((string)data["data"], store.Key)).AsObject();
                }
                var call = new Call { Store = store, Endpoint = endpoint, Data = data };
                JsonObject answer;
                lock (store)
                {
                    bool bearer = endpoint.EndsWith("A") || endpoint.EndsWith("ATest");
                    answer = bearer && request.Headers.Authorization.ToString() != "Bearer " + (string)store.Db["bearer_token"] ? Error("tokenDoesntMatch") : handler(call);
                }
                string text = Store.ToJson(answer).Replace("{site}", request.Scheme + "://" + request.Host);
                return encoded ? Results.Text(Codec.Encode(text, store.Key), "text/plain") : Results.Text(text, "application/json");
            });
        }

        static JsonObject Error(string error)
        {
            return new JsonObject { ["error"] = error };
        }

        static JsonObject Ok(string name, JsonNode value)
        {
            return new JsonObject { ["error"] = "none", [name] = value };
        }

        static JsonObject Menu(Call c)
        {
            var menu = c.Store.Db["menus"][(string)c.Data["menu"] ?? "app_menu"]?.DeepClone().AsArray() ?? new JsonArray();
            foreach (var item in menu)
            {
                item["hasChildren"] = menu.Any(other => (int)other["menu_item_parent"] == (int)item["ID"]);
            }
            return Ok("items", menu);
        }

        static JsonObject Login(Call c)
        {
            var user = c.User;
            if (user == null)
            {
                return Error("unknownUser");
            }
            if ((string)user["password"] != (string)c.Data["password"])
            {
                return Error("wrongPassword");
            }
            if (c.LoginTest)
            {
                c.Store.Table("devices")[c.Uid.ToString()] = (string)c.Data["device_id"];
                c.Store.Save();
            }
            var answer = user.DeepClone().AsObject();
            answer.Remove("password");
            return Ok("user", answer);
        }

        static JsonObject SurveysByMail(Call c)
        {
            if (c.LoginTest && c.OtherDevice())
            {
                return Error("tokenDoesntMatch");
            }
            string email = (string)c.Data["email"] ?? "";
            int type = (int?)c.Data["type"] ?? 0;
            var surveys = new JsonArray(c.Store.Db["surveys"].AsArray()
                .Where(s => s["emails"].AsArray().Any(e => string.Equals((string)e, email, StringComparison.OrdinalIgnoreCase)))
                .Where(s => type == 0 || (int?)s["type"] == type)
                .Select(s => Served(c, s)).ToArray());
            var answer = Ok("surveys", surveys);
            answer["categories"] = c.Store.Db["categories"].DeepClone();
            return answer;
        }

        static JsonObject Survey(Call c)
        {
            return c.Store.Db["surveys"].AsArray().FirstOrDefault(s => (int)s["id"] == (int)c.Data["id"])?.AsObject();
        }

        static bool Allowed(Call c, JsonObject survey)
        {
            string password = (string)survey["access_password"] ?? "";
            return (bool)survey["isDemoModel"]
                || survey["emails"].AsArray().Any(e => string.Equals((string)e, (string)c.Data["email"], StringComparison.OrdinalIgnoreCase))
                || ((int?)c.Data["install"] == 1 && (password == "" || password == (string)c.Data["survey_password"]));
        }

        static JsonObject SurveyById(Call c)
        {
            var survey = Survey(c);
            if (survey == null)
            {
                return Error("notFound");
            }
            if (c.LoginTest && c.OtherDevice())
            {
                return Error("tokenDoesntMatch");
            }
            return Ok("survey", Served(c, survey));
        }

        // The survey as the app gets it: without the server's own fields, with each file's size and
        // change time (Unix seconds) read from the file itself.
        static JsonNode Served(Call c, JsonNode survey)
        {
            var s = survey.DeepClone().AsObject();
            s.Remove("emails");
            s.Remove("access_password");
            foreach (var element in s["modules"].AsArray().Where(m => m["elements"] != null).SelectMany(m => m["elements"].AsArray()))
            {
                string url = (string)element["url"];
                if (url != null && url.StartsWith("{site}/"))
                {
                    var info = new FileInfo(Path.Combine(c.Store.WebRoot, url.Substring(7)));
                    if (info.Exists)
                    {
                        element["filesize"] = info.Length;
                        element["updated"] = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeSeconds();
                    }
                }
            }
            return s;
        }

        static int NextResultId(Store store)
        {
            int id = (int?)store.Db["next_result_id"] ?? 1;
            store.Db["next_result_id"] = id + 1;
            return id;
        }

        static JsonObject GetResult(Call c)
        {
            var results = c.Store.Table("results");
            string key = c.Uid + "-" + (int)c.Data["sid"];
            if (results[key] == null)
            {
                results[key] = new JsonObject { ["id"] = NextResultId(c.Store), ["sid"] = (int)c.Data["sid"], ["user"] = (string)c.User?["login"] ?? "", ["result"] = new JsonArray() };
                c.Store.Save();
            }
            return Ok("result", results[key].DeepClone());
        }

        static JsonObject UploadResult(Call c)
        {
            var result = c.Data["result"].DeepClone().AsObject();
            var results = c.Store.Table("results");
            string key = c.Uid + "-" + (int)result["sid"];
            result["id"] = results[key] != null ? (int)results[key]["id"] : NextResultId(c.Store);
            results[key] = result;
            c.Store.Save();
            return Ok("id", (int)result["id"]);
        }

        // Where an upload goes: its FTP path and the web address it is reached at afterwards.
        static JsonObject DownloadPath(Call c)
        {
            string rel = "wp-content/uploads/results/" + (int)c.Data["rid"] + "/" + Path.GetFileName((string)c.Data["filename"]);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(c.Store.WebRoot, rel)));
            c.Store.Table("uploads")[rel] = new JsonObject { ["uid"] = c.Uid, ["rid"] = (int)c.Data["rid"], ["time"] = DateTime.UtcNow.ToString("o") };
            c.Store.Save();
            return Ok("file", new JsonObject { ["path"] = Store.FtpWebPrefix + "/" + rel, ["url"] = "{site}/" + rel });
        }

        // The first start date of a user's course is kept; reset replaces it.
        static JsonObject StartDate(Call c)
        {
            var dates = c.Store.Table("start_dates");
            string key = (int)c.Data["uid"] + "-" + (int)c.Data["sid"];
            if (dates[key] == null || (bool?)c.Data["reset"] == true)
            {
                dates[key] = (string)c.Data["start_date"];
                c.Store.Save();
            }
            return Ok("timing", new JsonObject { ["error"] = 0, ["uid"] = (int)c.Data["uid"], ["sid"] = (int)c.Data["sid"], ["start_date"] = (string)dates[key] });
        }
    }
}
