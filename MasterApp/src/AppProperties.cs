using Plugin.Settings;

namespace MasterApp
{
    /// <summary>
    /// The user's values, kept across app starts in the device settings.
    /// </summary>
    public static class AppProperties
    {
        // Errors the backend reports; SettingsLocal.loadSurveyError holds one of them (0 = none).
        public enum Api_errors
        {
            none,
            tokenDoesntMatch
        }

        public static string UserName { get => CrossSettings.Current.GetValueOrDefault(nameof(UserName), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserName), value); }
        public static string UserPassword { get => CrossSettings.Current.GetValueOrDefault(nameof(UserPassword), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserPassword), value); }
        public static string UserEmail { get => CrossSettings.Current.GetValueOrDefault(nameof(UserEmail), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserEmail), value); }
        public static string UserID { get => CrossSettings.Current.GetValueOrDefault(nameof(UserID), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserID), value); }
        // Group names of the user, comma separated.
        public static string UserGroups { get => CrossSettings.Current.GetValueOrDefault(nameof(UserGroups), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserGroups), value); }
        public static bool UserIsAdmin { get => CrossSettings.Current.GetValueOrDefault(nameof(UserIsAdmin), false); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserIsAdmin), value); }
        public static bool UserIsVerification { get => CrossSettings.Current.GetValueOrDefault(nameof(UserIsVerification), false); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserIsVerification), value); }
        public static bool UserDoesNotLogout { get => CrossSettings.Current.GetValueOrDefault(nameof(UserDoesNotLogout), false); set => CrossSettings.Current.AddOrUpdateValue(nameof(UserDoesNotLogout), value); }
        public static string SurveyPassword { get => CrossSettings.Current.GetValueOrDefault(nameof(SurveyPassword), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(SurveyPassword), value); }
        // Made once from the user name and the time; tells this device from others using the account.
        public static string DeviceID { get => CrossSettings.Current.GetValueOrDefault(nameof(DeviceID), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(DeviceID), value); }
        // JSON list of SurveyTimingModel: when the user started each timed course.
        public static string CourseTimings { get => CrossSettings.Current.GetValueOrDefault(nameof(CourseTimings), ""); set => CrossSettings.Current.AddOrUpdateValue(nameof(CourseTimings), value); }
        // The menu loaded from the backend and its layout (0 grid, 1 list).
        public static string MainMenuName { get => CrossSettings.Current.GetValueOrDefault(nameof(MainMenuName), Constants.WP_Menu_Name); set => CrossSettings.Current.AddOrUpdateValue(nameof(MainMenuName), value); }
        public static int MainMenuType { get => CrossSettings.Current.GetValueOrDefault(nameof(MainMenuType), Constants.menuType); set => CrossSettings.Current.AddOrUpdateValue(nameof(MainMenuType), value); }
    }
}
