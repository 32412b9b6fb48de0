// Stands in for the Plugin.Settings package: the app's preferences. The values are kept as JSON
// in CrossSettings.FilePath (set by the host), so they last across starts.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static string FilePath { get; set; } = Path.Combine(Path.GetTempPath(), "MasterApp", "settings.json");

        public static SettingsImplementation Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation
    {
        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);

        // A null string removes the key, as the package does.
        public bool AddOrUpdateValue(string key, string value) => Set(key, value == null ? null : new JValue(value));
        public bool AddOrUpdateValue(string key, bool value) => Set(key, new JValue(value));
        public bool AddOrUpdateValue(string key, int value) => Set(key, new JValue(value));

        static T Get<T>(string key, T defaultValue)
        {
            var token = Load()[key];
            return token == null ? defaultValue : token.ToObject<T>();
        }

        // Returns whether the stored value changed.
        static bool Set(string key, JToken value)
        {
            var values = Load();
            if (JToken.DeepEquals(values[key], value))
            {
                return false;
            }
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
            Save(values);
            return true;
        }

        static JObject Load()
        {
            return File.Exists(CrossSettings.FilePath) ? JObject.Parse(File.ReadAllText(CrossSettings.FilePath)) : new JObject();
        }

        static void Save(JObject values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CrossSettings.FilePath));
            File.WriteAllText(CrossSettings.FilePath, values.ToString());
        }
    }
}
