using System;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Den
{
    /// <summary>
    /// One extension of the gallery (the Den) in its latest version: name and version are required;
    /// title, icon and description are optional.
    /// </summary>
    internal sealed class PrivobexDenExtension
    {
        private PrivobexDenExtension(JObject obj)
        {
            this.Name = (string)obj.Property("name") ?? throw new FormatException("The gallery entry has no name.");
            this.Version = Version.Parse((string)obj.Property("version"));
            this.Title = (string)obj.Property("title") ?? this.Name;
            this.IconUrl = (string)obj.Property("icon");
            this.Description = (string)obj.Property("description");
        }

        public string Name { get; }
        public string Title { get; }
        public Version Version { get; }
        public string IconUrl { get; }
        public string Description { get; }

        /// <summary>Null for an entry with a missing or malformed name or version, so one bad entry does not fail the list.</summary>
        public static PrivobexDenExtension TryParse(JObject obj)
        {
            try
            {
                return new PrivobexDenExtension(obj);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
            {
                return null;
            }
        }
    }
}
