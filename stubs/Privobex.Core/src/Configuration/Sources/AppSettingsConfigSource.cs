// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Configuration;

namespace Privobex.Configuration.Sources
{
    /// <summary>
    /// The default source of a <see cref="Config"/> section: the program's appSettings, key "Scope.Key"
    /// (the layout the later shared configuration still reads from App_appSettings.config). Writes go to
    /// the program's own .config file.
    /// </summary>
    public sealed class AppSettingsConfigSource : IConfigSource
    {
        public string ReadConfigValue(string scope, string key) => ConfigurationManager.AppSettings[scope + "." + key];

        public void WriteConfigValue(string scope, string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            settings.Remove(scope + "." + key);
            if (value != null)
                settings.Add(scope + "." + key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
