/*
 * Stores configuration values in the database by scope and key, and inside a web request reads
 * them from a per-request dictionary of all rows. Outside a request, each read goes straight to
 * the database. Inside one, the first read loads every row into HttpContext.Items under
 * "ConfigCache", and later reads in that request are served from it. A write always goes to the
 * database and then drops the dictionary, so the next read in the request reloads everything.
 */
namespace Privobex.BuildMaster.Configuration.Sources
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Privobex.BuildMaster.Data;
    using Privobex.Configuration.Sources;

    public sealed class DatabaseConfigSource : IConfigSource
    {
        public string ReadConfigValue(string scope, string key)
        {
            var httpContext = HttpContext.Current;
            if (httpContext == null)
                return BuildMaster.Data.DB.Configuration_GetValue(scope, key, null);

            var cache = httpContext.Items["ConfigCache"] as Dictionary<ScopedKey, string>;
            if (cache == null)
            {
                // ToDictionary throws ArgumentException on duplicate keys, and ScopedKey ignores
                // case. So two rows whose scope and key differ only in case would make this load
                // fail. Interning lets equal names from many rows share one string instance.
                cache = BuildMaster.Data.DB.Configuration_GetConfiguration().ToDictionary(
                    c => new ScopedKey(string.Intern(c.Scope_Name), string.Intern(c.Key_Name)),
                    c => c.Value_Text
                );
                httpContext.Items["ConfigCache"] = cache;
            }

            // Lookup ignores case, so ("coreex", "apikey") matches a row stored as ("CoreEx",
            // "ApiKey"). A pair with no row gives null.
            return cache.GetValueOrDefault(new ScopedKey(scope, key));
        }
        public void WriteConfigValue(string scope, string key, string value)
        {
            BuildMaster.Data.DB.Configuration_SetValue(scope, key, value);
            var httpContext = HttpContext.Current;
            if (httpContext != null)
            {
                // Drops the cached dictionary so later reads in this request see the new value
                // instead of the one loaded before the write.
                httpContext.Items.Remove("ConfigCache");
            }
        }

        private sealed class ScopedKey : IEquatable<ScopedKey>
        {
            public ScopedKey(string scope, string key)
            {
                this.Scope = scope;
                this.Key = key;
            }

            public string Scope { get; private set; }
            public string Key { get; private set; }

            public bool Equals(ScopedKey other)
            {
                if (object.ReferenceEquals(this, other))
                    return true;
                if (other == null)
                    return false;

                return string.Equals(this.Scope, other.Scope, StringComparison.OrdinalIgnoreCase) && string.Equals(this.Key, other.Key, StringComparison.OrdinalIgnoreCase);
            }
            public override bool Equals(object obj) => this.Equals(obj as ScopedKey);
            /// <summary>
            /// Hashes both parts with the same case-insensitive comparer used in Equals, so keys
            /// that compare equal also hash alike.
            /// </summary>
            public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Scope) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Key);
            public override string ToString() => this.Scope + "." + this.Key;
        }
    }
}
