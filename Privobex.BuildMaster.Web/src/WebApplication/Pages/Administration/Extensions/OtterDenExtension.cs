using System;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    /// <summary>
    /// Builds an extension description from one JSON entry of the feed's version list.
    /// </summary>
    internal sealed class OtterDenExtension
    {
        private OtterDenExtension(JObject obj)
        {
            // Version.Parse throws when version or _minimumVersion is missing or malformed, which
            // makes TryParse reject the entry.
            this.Name = (string)obj.Property("name");
            this.Version = Version.Parse((string)obj.Property("version"));
            // The published time is taken as UTC by giving it a zero offset.
            this.Published = new DateTimeOffset((DateTime)obj.Property("published"), TimeSpan.Zero);
            this.IconUrl = (string)obj.Property("icon");
            this.MinimumProductVersion = Version.Parse((string)obj.Property("_minimumVersion"));
            var sdkVersion = (string)obj.Property("_sdkVersion");
            // _sdkVersion is optional, and its absence leaves SdkVersion null instead of failing.
            this.SdkVersion = sdkVersion == null ? null : Version.Parse(sdkVersion);
            this.Description = (string)obj.Property("description");
        }

        public string Name { get; }
        public Version Version { get; }
        public DateTimeOffset Published { get; }
        public string IconUrl { get; }
        public Version MinimumProductVersion { get; }
        public Version SdkVersion { get; }
        public string Description { get; }

        /// <summary>
        /// Any exception thrown while reading the entry yields null, and GetExtensionsAsync skips
        /// entries that return null.
        /// </summary>
        public static OtterDenExtension TryParse(JObject obj)
        {
            try
            {
                return new OtterDenExtension(obj);
            }
            catch
            {
                return null;
            }
        }
    }
}
