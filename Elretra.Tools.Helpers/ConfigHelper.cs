using System.Configuration;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Reads the appSettings of the program's configuration file.
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary> The setting as a bool, or <paramref name="defaultValue"/> when it is missing or not a bool. </summary>
        public static bool GetBoolSetting(string key, bool defaultValue) =>
            bool.TryParse(ConfigurationManager.AppSettings[key], out var value) ? value : defaultValue;

        /// <summary> The setting, or <paramref name="defaultValue"/> when it is missing. </summary>
        public static string GetStringSetting(string key, string defaultValue) =>
            ConfigurationManager.AppSettings[key] ?? defaultValue;
    }
}
