using System;
using Xamarin.Forms;
using System.Collections.Generic;
namespace MasterApp
{
    public abstract class ConstantsCommon
    {
        public enum AppType
        {
            DEFAULT,
            MOLA,
            QUAVARO,
            OBROTIX
        }

        // Simple Search
        public static bool simpleSearch = true;

        /// if true actual site modules only are loaded
        /// if false actual and parent site modules are laoded
        public static bool loadActualSiteModulesOnly = true;

        /// <summary>
        /// Feature switches below are static and shared by the whole app, so a change at runtime
        /// affects every screen.
        /// </summary>
        public static bool allowQRSurveyAccess = true;

        // max network hints shown
        public static int networkHintMax = 5;

        public static bool alwaysShowAllFiters = true;

        // tracking allowed
        public static bool appTrackingAllowed = true;
        
        // zoom function for WebView
        public static bool useZoomWebView = false;

        // show alert message on startup
        public static bool showHideStartupMessageDialogue = false;

        // show validation/console messages
        public static bool validationMode = false;

        // iFrame open mode: open in new window or same window
        public static bool openiFramesInNewWindow = false;

        // reloads a url directly on early load error otherwise reloads everything
        public static bool reloadWebPageDirectly = true;

        // should application check whether or not files exist in the local files directory
        // can be persistet as a setting in the future.
        public static bool alwaysCheckFileExistence = false;

        // same as navigation tried, only required on android to check whether or not a view has been loaded at least once successfully
        public static bool firstAndroidWebViewLoad = true;

        // checks whether or not android back button should be used to navigate in the history or if the user
        // just logged in and should be directed to the menu
        public static bool afterLogin = false;

        // error message if login failed
        public static string errorMessageLogin = "";

        // forces that no navigation will be tried if somebody already pressed a menu item
        public static bool navigationOpened = false;

        // stores urls 
        public static List<string> lastURLs = new List<string>();

        // transport folders which should be loaded
        public static List<string> transferFolders = new List<string>{"Transfer"};

        public enum PermissionType
        {
            PERMISSION_DEFAULT,
            PERMISSION_CAMERA,
            PERMISSIOM_MICROPHONE,
            PERMISSION_STORAGE,
            PERMISSION_LOCATION
        }

        public enum CategoryType
        {
            CATEGORY_DEFAULT,
            CATEGORY_MAIN,
            CATEGORY_SUB,
            CATEGORY_SUB_1,
            CATEGORY_SUB_2
        }

        public enum LanguageType
        {
            LANGUAGE_DE,
            LANGUAGE_EN,
            LANGUAGE_ES
        }
        public static class AvailableLanguages { public const int de = (int)LanguageType.LANGUAGE_DE, en = (int)LanguageType.LANGUAGE_EN, es = (int)LanguageType.LANGUAGE_ES; }

        public enum SurveyType
        {
            TYPE_DEFAULT,
            TYPE_SURVEY,
            TYPE_COURSE
        }

        // app type of the corresponding customer
        public static AppType appType = AppType.DEFAULT;
        public static string AppIdentifier = "";

        /* TESTING RESOURCES ONLY */
        public static string DemoUserEmail = "";

        /* Push messages settings */
        public static bool usePush = false;
        public static int pushCategoryID = 89;

        /* Feature switches 
         * Login, QR
         */
        public static bool useLogin = true;
        public static bool useQR = false;
        public static bool useLoginTest = true;
        
        /* URL SETTINGS
         * 
         */
        public static string baseURL = "";
        public static string survURL = "";
        public static string baseURLDev = "";
        public static string baseWebURL = "";

        /* URL Scheme which is used for opening the app on different platforms
         */
        public static string URL_Scheme = "appconnect";

        /* View configuration settings
         */

        // Menu Type Options: 0 = Grid, 1 = List
        public static int menuType = 0;
        public static bool showCategories = false;
        public static bool menuIndentNoImage = false;

        // Language Settings
        public static int actualLanguage = 0;
        public static string[][][] allCategoryLanguages;
        public static bool showCategoryHeadings = false;

        // Header Settings
        public static bool addHeadersToWebView = false;
        /// <summary>
        /// Extra headers sent with WebView requests only while addHeadersToWebView is true.
        /// </summary>
        public static Dictionary<string, string> headers = new Dictionary<string, string>();

        // tells the application to return from the survey to the exact position which was open when the user tapped the open survey button on the menu
        public static bool returnFromSurvey = false;

        // should menu look like columnsly designed web app or is a normal app menu sufficient
        public static bool useSwitchedMenu = false;

        // defines how long the hide and show animation of the Switched Menu may take
        // milliseconds
        public static uint manimationDuration_Menu = 300;

        // hides page navigation if only one page is counted
        public static bool hidePageNavigationWhenSinglePage = false;
        public static bool showCourseFilters = false;
        public static bool isObsalia = false;
        public static bool isAnimated = false;

        /* GPS Settings
         * 
         */
        public static int GPSCacheMaxMinutes = 30;


        public static int deletionTimespanDays = 21;

        // encodes json string for communication with API
        public static bool encryptData = true;

        // encodes string with basic algorithm
        public static bool encryptUsername = true;

        // encoding string for basic encoding
        // backend has to know the same string
        public static string encodeString = "YOUR_ENCODE_STRING";

        // set to true by AppTask of the corresponding App
        public static bool useBearerAuth = false;
        public static string bearerToken = "";

        /* Language Settings
         * 
         */
        public static string[] supported_languages = new string[] { "de" };


        // Connection Settings
        public static string WP_Menu_Name = "app_menu";
        public static string QR_URL_Scheme = "appconnect";

        //WordPress OAuth settings
        public static string WP_userId = "";
        public static string WP_key = "";
        public static string WP_secret = "";
        /// <summary>
        /// Static initializers run in textual order, so this copies baseURL as it is at type load;
        /// a later change to baseURL does not update it.
        /// </summary>
        public static string WP_callback = baseURL;

        // Push settings OneSignal
        public static string OneSignalAppID = "";

        // Push settings iOS apns Datei
        public static string VariantIdI_IOS = "YOUR_VARIANT_ID_IOS";
        public static string VariantSecret_IOS = "YOUR_VARIANT_SECRET_IOS";

        // Push settings Android
        public static string Token_Secret_And = "YOUR_SENDER_ID_ANDROID";
        public static string VariantID_And = "YOUR_VARIANT_ID_ANDROID";
        public static string VariantSecret_And = "YOUR_VARIANT_SECRET_ANDROID";

        // FTP Connection settings
        public static string FTP_URL = "";
        public static string FTP_USER = "";
        public static string FTP_PASS = "";
        // Basis: URL without Port and Prefix
        // FTP server port is 21, but there is a prefix "/html/app/"
        // Replace-URL-Settings ( URL which appears on webview )
        public static string FTP_REPLACE_URL = "";
        public static string FTP_PREFIX = "";
        public static bool FTP_SSL = false;

        // webview shows URL and real URL will have the prefix
        public static string FTP_REPLACE_PREFIX = "/html/wordpress";

        // root prefix to upload standard wp settings (e.g. QR codes, standard questionnaire)
        public static string FTP_REPLACE_PREFIX_HTMLWOPRDPRESS_UPLOAD = "/html/wordpress";

        // WebDav Connection settings
        public static string WebDav_URL = "";


        /* Xamarin Colors 
         * 
         */
        public static Color successColor = Color.Green;
        public static Color neutralColor = Color.Gray;
        public static Color failedColor = Color.Red;

        public static Color colorSelected = Color.FromRgb(237, 137, 35);  // #ed8923
        public static Color colorDeselected = Color.FromRgb(153, 153, 153); // #999999
        public static Color colorDeselectedChoice = Color.FromRgb(255, 255, 255);

        public static Color colorLernboxMenuSelectedFG = Color.White;
        public static Color colorLernboxMenuSelectedBG = Color.FromRgb(255, 127, 0);

        public static Color colorLernboxMenuDeselectedFG = Color.Black;
        public static Color colorLernboxMenuDeselectedBG = Color.FromRgb(230, 230, 230);

        public static Color colorProgressDownloaded = Color.FromRgb(222, 221, 222);
        public static Color colorProgressUpdateAvailable = Color.FromRgb(250, 250, 4);

        /* WordPress API URL´s
         * 
         */
        // Standard Endpoints
        public static string WP_RestUrl = "/wp-json/wp/v2/";
        public static string WP_TriRESTUrl = "/wp-json/tri/v1/";
        public static string WP_TriSurveyUrl = "/wp-json/tri/v1/survey/";

        // OAuth Endpoints
        public static string WP_RequestURL = "/oauth1/request";
        public static string WP_AuthURL = "/oauth1/authorize";
        /// <summary>
        /// Unlike the other OAuth endpoints, this path has no leading slash.
        /// </summary>
        public static string WP_AccessURL = "oauth1/access";

        // Basic Endpoints
        public static string WP_End_Posts = "posts";
        public static string WP_Endpoint_Post_Items = "posts/items";
        public static string WP_Filter_Categories = "?filter[category_name]=";

        public static string WP_Endpoint_Menu_Items = "menus/items";
        public static string WP_Endpoint_Menu_ItemsEnc = "menus/itemsEnc";
        public static string WP_Endpoint_Menu_ItemsEncA = "menus/itemsEncA";

        public static string WP_Endpoint_User_Loggedin = "user/loggedin";
        public static string WP_Endpoint_User_LoggedinEnc = "user/loggedinEnc";
        public static string WP_Endpoint_User_LoggedinEncA = "user/loggedinEncA";
        public static string WP_Endpoint_User_LoggedinEncTest = "user/loggedinEncTest";
        public static string WP_Endpoint_User_LoggedinEncATest = "user/loggedinEncATest";

        public static string WP_Endpoint_User_Login_Test = "test_different_device_ids";
        public static string WP_Endpoint_User_set_Timing = "set_survey_start_date";

        public static string WP_Endpoint_Survey_GetMail = "get_surveys_by_email";
        public static string WP_Endpoint_Survey_GetMailInstall = "get_surveys_by_email_install";
        public static string WP_Endpoint_Survey_GetMailInstallA = "get_surveys_by_email_installA";
        public static string WP_Endpoint_Survey_GetMailInstallLoginTest = "get_surveys_by_email_install_login_test";
        public static string WP_Endpoint_Survey_GetMailInstallLoginTestA = "get_surveys_by_email_install_login_testA";

        /// <summary>
        /// Holds the same endpoint name as WP_Endpoint_Survey_GetMailInstallLoginTest.
        /// </summary>
        public static string WP_Endpoint_Survey_GetMailInstallLoginTestBearer = "get_surveys_by_email_install_login_test";

        public static string WP_Endpoint_Survey_GetID = "get_survey_by_id";
        public static string WP_Endpoint_Survey_GetIDA = "get_survey_by_idA";
        public static string WP_Endpoint_Survey_GetIDLoginTest = "get_survey_by_id_login_test";
        public static string WP_Endpoint_Survey_GetIDLoginTestA = "get_survey_by_id_login_testA";

        public static string WP_Endpoint_Survey_CheckAccess = "check_user_access";

        public static string WP_Endpoint_Survey_GetResult = "get_result";
        public static string WP_Endpoint_Survey_UploadResult = "upload_result";
        
        public static string WP_Endpoint_Survey_UploadFile = "upload_file";
        public static string WP_Endpoint_Survey_UploadFilePath = "get_download_path";

        /* Mantis API Endpoints 
         * 
         */
        // Mantis REST URL
        public static string Mantis_RestUrl = baseURL + "/apis/mantis/api/";
        public static int Mantis_projectID = 1;
        public static string Mantis_End_INSERT = "insert_issue";


        /* News and Feedback URL´s 
         * 
         */
        public static string URL_News = "";
        public static string URL_Feedback = "";
        /// <summary>
        /// Built from baseURL when the type loads, so it keeps the value baseURL had then, not
        /// later assignments.
        /// </summary>
        public static string URL_LOGIN_REDIRECT = baseURL+"/app-login/";
        public static string URL_Password = "";
        public static string URL_PasswordFogotten = "";

        // Message GPS aktiv
        public static string GPS_Info_String = "GPS Daten werden erfasst, dies kann einen kurzen Zeitraum dauern.\r\nIst GPS für diese App aktiviert?";


        /// <summary>
        /// Protected so that the class can only be used through a subclass; all members are static
        /// anyway.
        /// </summary>
        protected ConstantsCommon()
        {
        }
    }
}
