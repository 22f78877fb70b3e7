using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility;

namespace Privobex.BuildMaster.Web
{
    partial class ExtensionDownloader
    {
        partial class Gallery
        {
            /// <summary>
            /// Asks the product updates service as <see cref="GetAvailableUpdatesAsync"/> does; a service
            /// that can't be reached throws.
            /// </summary>
            public static UpdateInfo GetAvailableUpdates(bool useKey, bool includeReleaseNotes)
                => GetAvailableUpdatesAsync(useKey, includeReleaseNotes).GetAwaiter().GetResult();

            /// <summary>The extensions loaded from the extensions path, by name.</summary>
            public static IDictionary<string, GalleryExtensionInfo> GetInstalledExtensions()
            {
                return ExtensionsManager.GetExtensions()
                    .GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .ToDictionary(e => e.Name, e => new GalleryExtensionInfo(e.Name, e.Version, e.Description), StringComparer.OrdinalIgnoreCase);
            }

            partial class UpdateInfo
            {
                /// <summary>
                /// The extensions the gallery offers, by name. The service's reply lists releases
                /// only, so the gallery offers none.
                /// </summary>
                public IDictionary<string, GalleryExtensionInfo> Extensions { get; } = new Dictionary<string, GalleryExtensionInfo>(StringComparer.OrdinalIgnoreCase);
            }

            public sealed class GalleryExtensionInfo
            {
                internal GalleryExtensionInfo(string name, Version version, string summary)
                {
                    this.Name = name;
                    this.Version = version;
                    this.Summary = summary;
                }

                public string Name { get; private set; }
                public Version Version { get; private set; }
                public string Summary { get; private set; }
            }
        }
    }
}
