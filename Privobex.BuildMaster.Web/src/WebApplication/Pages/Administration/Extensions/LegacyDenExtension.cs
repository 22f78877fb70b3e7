/*
 * Holds one entry of the extension feed, built from a JSON object by TryParse. TryParse turns any
 * failure while reading the object into null, so callers can simply filter bad entries out.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    internal sealed class LegacyDenExtension
    {
        /// <summary>
        /// name, version, published and _minimumVersion must be present and well-formed or
        /// construction throws. icon, description and _sdkVersion may be absent and then become
        /// null.
        /// </summary>
        private LegacyDenExtension(JObject obj)
        {
            this.Name = (string)obj.Property("name");
            this.Version = Version.Parse((string)obj.Property("version"));
            // The published timestamp is paired with a zero offset, i.e. read as UTC.
            this.Published = new DateTimeOffset((DateTime)obj.Property("published"), TimeSpan.Zero);
            this.IconUrl = (string)obj.Property("icon");
            this.MinimumProductVersion = Version.Parse((string)obj.Property("_minimumVersion"));
            string sdkVersion = (string)obj.Property("_sdkVersion");
            this.BuildMasterSdkVersion = sdkVersion != null ? Version.Parse(sdkVersion) : null;
            this.Description = (string)obj.Property("description");
        }

        public string Name { get; }
        public Version Version { get; }
        public DateTimeOffset Published { get; }
        public string IconUrl { get; }
        public Version MinimumProductVersion { get; }
        public Version BuildMasterSdkVersion { get; }
        public string Description { get; }

        /// <summary>
        /// The suffix check is case-sensitive, so a name ending in "legacy" does not count.
        /// </summary>
        public bool IsLegacy => this.Name.EndsWith("Legacy");

        public static LegacyDenExtension TryParse(JObject obj)
        {
            try
            {
                return new LegacyDenExtension(obj);
            }
            catch
            {
                return null;
            }
        }
    }
}
