// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Configuration;

namespace Privobex.Configuration.Sources
{
    /// <summary>
    /// The default source of a <see cref="Config"/> section: the appSettings of the program's own .config file
    /// (with the file its appSettings name, such as App_appSettings.config), key "Scope.Key". Each access
    /// reads the file afresh, so a value written is read back at once.
    /// </summary>
    public sealed class AppSettingsConfigSource : IConfigSource
    {
        public string ReadConfigValue(string scope, string key) => Open().AppSettings.Settings[scope + "." + key]?.Value;

        public void WriteConfigValue(string scope, string key, string value)
        {
            var config = Open();
            var settings = config.AppSettings.Settings;
            settings.Remove(scope + "." + key);
            if (value != null)
                settings.Add(scope + "." + key, value);
            config.Save(ConfigurationSaveMode.Modified);
        }

        private static System.Configuration.Configuration Open() => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
    }
}
