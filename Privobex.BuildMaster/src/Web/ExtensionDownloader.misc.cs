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
            /// The extension gallery is the maker's service, which is not asked: it offers no extensions
            /// and no version newer than this one, and no licence key is sent anywhere.
            /// </summary>
            public static UpdateInfo GetAvailableUpdates(bool useKey, bool includeReleaseNotes)
                => new(typeof(Gallery).Assembly.GetName().Version, new SortedList<Version, ReleaseNote[]>());

            /// <summary>The extensions loaded from the extensions path, by name.</summary>
            public static IDictionary<string, GalleryExtensionInfo> GetInstalledExtensions()
            {
                return ExtensionsManager.GetExtensions()
                    .GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .ToDictionary(e => e.Name, e => new GalleryExtensionInfo(e.Name, e.Version, e.Description ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            }

            partial class UpdateInfo
            {
                /// <summary>The extensions the gallery offers, by name.</summary>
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
