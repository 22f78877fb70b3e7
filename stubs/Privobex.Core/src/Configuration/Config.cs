// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Globalization;
using Privobex.Configuration.Sources;

namespace Privobex.Configuration
{
    /// <summary>
    /// A section of settings: every value is read from and written to the section's source under the
    /// section's scope, at each access (nothing is cached here).
    /// </summary>
    public abstract class Config
    {
        private readonly string scope;

        protected Config(string scope) => this.scope = scope;

        /// <summary>The store of this section; the program's appSettings unless a section says otherwise.</summary>
        protected virtual IConfigSource GetConfigSource() => new AppSettingsConfigSource();

        protected string ReadValue(string key) => this.GetConfigSource().ReadConfigValue(this.scope, key);
        protected void WriteValue(string key, string value) => this.GetConfigSource().WriteConfigValue(this.scope, key, value);
        protected void WriteValue(string key, bool? value) => this.WriteValue(key, value?.ToString());
        protected void WriteValue(string key, int? value) => this.WriteValue(key, value?.ToString(CultureInfo.InvariantCulture));

        /// <summary>"True"/"False" in any case; null when absent or anything else.</summary>
        protected bool? ReadBoolean(string key) => bool.TryParse(this.ReadValue(key), out var b) ? b : null;
        /// <summary>An invariant integer; null when absent or not a number.</summary>
        protected int? ReadInt32(string key) => int.TryParse(this.ReadValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;
    }
}
