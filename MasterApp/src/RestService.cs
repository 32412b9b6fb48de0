using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MasterApp.Resources;
using MasterApp.@static.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The web site's REST plugin: POSTs a JSON object to baseURL + WP_RestUrl / WP_TriRESTUrl +
    /// endpoint and reads the JSON object it answers ("error": none or the error's name, and the
    /// data). With encryptData the object goes as {"data": encode(json)} and the answer comes
    /// encoded; with useBearerAuth the bearer token goes in the Authorization header and the
    /// endpoints ending in A are used; with useLoginTest the ...Test / ..._login_test endpoints,
    /// for which the backend checks this device against the one the user last logged in with.
    /// </summary>
    public class RestService
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The basic encoding the backend shares (encodeString): XOR with the key, then Base64.
        /// </summary>
        public static string encode(string text)
        {
            return Convert.ToBase64String(xor(Encoding.UTF8.GetBytes(text)));
        }

        public static string decode(string text)
        {
            return Encoding.UTF8.GetString(xor(Convert.FromBase64String(text)));
        }

        static byte[] xor(byte[] data)
        {
            byte[] key = Encoding.UTF8.GetBytes(Constants.encodeString);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= key[i % key.Length];
            }
            return data;
        }

        /// <summary>
        /// Sends data with the user's name, e-mail and device ID; null when the backend can't be reached.
        /// </summary>
        async Task<JObject> post(string path, string endpoint, JObject data)
        {
            if (Constants.encryptUsername)
            {
                data["user_enc"] = encode(AppProperties.UserName);
            }
            else
            {
                data["user"] = AppProperties.UserName;
            }
            data["device_id"] = AppProperties.DeviceID;
            if (data["email"] == null)
            {
                data["email"] = AppProperties.UserEmail;
            }

            string body = data.ToString(Formatting.None);
            if (Constants.encryptData)
            {
                body = new JObject { ["data"] = encode(body) }.ToString(Formatting.None);
            }
            var request = new HttpRequestMessage(HttpMethod.Post, Constants.baseURL + path + endpoint) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            if (Constants.useBearerAuth)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Constants.bearerToken);
            }
            try
            {
                HttpResponseMessage response = await client.SendAsync(request);
                string text = await response.Content.ReadAsStringAsync();
                return JObject.Parse(Constants.encryptData ? decode(text) : text);
            }
            catch (Exception ex)
            {
                Console.WriteLine("RestService " + endpoint + ": " + ex.Message);
                return null;
            }
        }

        static bool ok(JObject answer)
        {
            return answer != null && (string)answer["error"] == "none";
        }

        static string variant(string plain, string bearer)
        {
            return Constants.useBearerAuth ? bearer : plain;
        }

        /// <summary>
        /// The entries of the user's menu (AppProperties.MainMenuName); empty when none came.
        /// </summary>
        public async Task<List<NavItemModel>> GetAllNavItems()
        {
            string endpoint = Constants.encryptData ? variant(Constants.WP_Endpoint_Menu_ItemsEnc, Constants.WP_Endpoint_Menu_ItemsEncA) : Constants.WP_Endpoint_Menu_Items;
            JObject answer = await post(Constants.WP_RestUrl, endpoint, new JObject { ["menu"] = AppProperties.MainMenuName });
            return ok(answer) ? answer["items"].ToObject<List<NavItemModel>>() : new List<NavItemModel>();
        }

        /// <summary>
        /// Logs in with AppProperties.UserName / UserPassword and stores the user's values that the
        /// backend returns; on failure errorMessageLogin holds the backend's error.
        /// </summary>
        public async Task<bool> userLogin()
        {
            string endpoint = Constants.WP_Endpoint_User_Loggedin;
            if (Constants.encryptData)
            {
                endpoint = Constants.useLoginTest
                    ? variant(Constants.WP_Endpoint_User_LoggedinEncTest, Constants.WP_Endpoint_User_LoggedinEncATest)
                    : variant(Constants.WP_Endpoint_User_LoggedinEnc, Constants.WP_Endpoint_User_LoggedinEncA);
            }
            JObject answer = await post(Constants.WP_RestUrl, endpoint, new JObject { ["password"] = AppProperties.UserPassword });
            if (!ok(answer))
            {
                Constants.errorMessageLogin = answer == null ? "" : (string)answer["error"];
                return false;
            }
            Constants.errorMessageLogin = "";
            JToken user = answer["user"];
            AppProperties.UserEmail = (string)user["email"];
            AppProperties.UserID = user["id"].ToString();
            AppProperties.UserIsAdmin = (int)user["admin"] == 1;
            AppProperties.UserIsVerification = (int)user["verification"] == 1;
            AppProperties.UserDoesNotLogout = (int)user["does_not_logout"] == 1;
            AppProperties.UserGroups = (string)user["groups"];
            string menu = (string)user["menu"];
            AppProperties.MainMenuName = string.IsNullOrEmpty(menu) ? Constants.WP_Menu_Name : menu;
            SettingsLocal.Default.adminMode = AppProperties.UserIsAdmin;
            return true;
        }

        /// <summary>
        /// True when the user is logged in on another device than this one.
        /// </summary>
        public async Task<bool> TestDifferentDeviceIDs()
        {
            JObject answer = await post(Constants.WP_TriRESTUrl, Constants.WP_Endpoint_User_Login_Test, new JObject());
            return ok(answer) && (bool)answer["different"];
        }

        /// <summary>
        /// The surveys for the user's e-mail (the demo e-mail without one); the categories that came
        /// with them go to SettingsLocal.Default.categories, the backend's error to loadSurveyError.
        /// Null when none came.
        /// </summary>
        public async Task<List<SurveyModel>> getSurveysByMail(int type)
        {
            string endpoint = Constants.WP_Endpoint_Survey_GetMail;
            if (Constants.encryptData)
            {
                endpoint = Constants.useLoginTest
                    ? variant(Constants.WP_Endpoint_Survey_GetMailInstallLoginTest, Constants.WP_Endpoint_Survey_GetMailInstallLoginTestA)
                    : variant(Constants.WP_Endpoint_Survey_GetMailInstall, Constants.WP_Endpoint_Survey_GetMailInstallA);
            }
            string email = AppProperties.UserEmail == "" ? Constants.DemoUserEmail : AppProperties.UserEmail;
            JObject answer = await post(Constants.WP_TriRESTUrl, endpoint, new JObject { ["type"] = type, ["email"] = email });
            SettingsLocal.Default.loadSurveyError = answer == null ? (int)AppProperties.Api_errors.none : (int)Enum.Parse(typeof(AppProperties.Api_errors), (string)answer["error"]);
            if (SettingsLocal.Default.loadSurveyError == (int)AppProperties.Api_errors.tokenDoesntMatch)
            {
                MessagingCenter.Send<object, string[]>(this, "DisplayAlertSurveys", new string[] { AppResource.Error, AppResource.Logged_in_other, AppResource.OK });
            }
            if (!ok(answer))
            {
                return null;
            }
            SettingsLocal.Default.categories = answer["categories"].ToObject<CategoryModel>();
            List<SurveyModel> surveys = answer["surveys"].ToObject<List<SurveyModel>>();
            return surveys.Count > 0 ? surveys : null;
        }

        /// <summary>
        /// One survey; with checkAccess 1 the backend first checks the user's access (SurveyPassword),
        /// install 1 asks for a survey opened by an app link. Null when refused or not there.
        /// </summary>
        public async Task<SurveyModel> getSurveyByID(int id, bool isDemo, int checkAccess = 0, int install = 0)
        {
            var data = new JObject { ["id"] = id, ["install"] = install, ["survey_password"] = AppProperties.SurveyPassword };
            if (checkAccess == 1)
            {
                JObject access = await post(Constants.WP_TriRESTUrl, Constants.WP_Endpoint_Survey_CheckAccess, (JObject)data.DeepClone());
                if (!ok(access) || !(bool)access["access"])
                {
                    return null;
                }
            }
            string endpoint = Constants.useLoginTest && !isDemo
                ? variant(Constants.WP_Endpoint_Survey_GetIDLoginTest, Constants.WP_Endpoint_Survey_GetIDLoginTestA)
                : variant(Constants.WP_Endpoint_Survey_GetID, Constants.WP_Endpoint_Survey_GetIDA);
            JObject answer = await post(Constants.WP_TriRESTUrl, endpoint, data);
            return ok(answer) ? answer["survey"].ToObject<SurveyModel>() : null;
        }

        /// <summary>
        /// The user's result of survey sid kept by the backend (a new empty one at first).
        /// </summary>
        public async Task<ResultModel> getResultModel(int rid, int sid)
        {
            JObject answer = await post(Constants.WP_TriRESTUrl, Constants.WP_Endpoint_Survey_GetResult, new JObject { ["rid"] = rid, ["sid"] = sid });
            return ok(answer) ? answer["result"].ToObject<ResultModel>() : null;
        }

        public async Task<bool> uploadResult(ResultModel rm)
        {
            JObject answer = await post(Constants.WP_TriRESTUrl, Constants.WP_Endpoint_Survey_UploadResult, new JObject { ["result"] = JObject.FromObject(rm) });
            return ok(answer);
        }

        /// <summary>
        /// The course start the backend keeps for the user (the first one sent, or this one with
        /// reset); the given timing when the backend can't be reached.
        /// </summary>
        public async Task<SurveyTimingModel> setSurveyStartDate(SurveyTimingModel timing, bool reset = false)
        {
            JObject answer = await post(Constants.WP_TriRESTUrl, Constants.WP_Endpoint_User_set_Timing,
                new JObject { ["uid"] = timing.uid, ["sid"] = timing.sid, ["start_date"] = timing.start_date, ["reset"] = reset });
            return ok(answer) ? answer["timing"].ToObject<SurveyTimingModel>() : timing;
        }

        /// <summary>
        /// Where a captured file of result rid goes: its FTP path and its web URL afterwards.
        /// </summary>
        public async Task<FileModel> getUploadImagePath(int rid, string filename)
        {
            JObject answer = await post(Constants.WP_TriRESTUrl, Constants.WP_Endpoint_Survey_UploadFilePath, new JObject { ["rid"] = rid, ["filename"] = filename });
            return ok(answer) ? answer["file"].ToObject<FileModel>() : null;
        }
    }
}
