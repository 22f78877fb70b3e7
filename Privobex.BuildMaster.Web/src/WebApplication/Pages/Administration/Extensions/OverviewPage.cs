/*
 * Builds the extensions administration page. It asks the extension gallery for available updates,
 * sorts installed extensions into update-available, up-to-date and custom groups, lists extensions
 * that failed to load, and groups gallery extensions that are not yet installed by tag. If the
 * gallery call throws, every gallery-dependent group comes out empty, the available section is
 * hidden, and a warning with a manual download link is shown instead. The groups are deferred LINQ
 * queries handed to nested Div controls, which enumerate them only in their own
 * CreateChildControls. Tiles link to the install, configure or delete pages, passing this page's
 * URL as the return address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.PageFree;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Administration.Extensions;

using Privobex.BuildMaster.Configuration;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    /// <summary>
    /// Access requires the ManageExtensions secured task, and the old .aspx path redirects
    /// temporarily to the canonical URL.
    /// </summary>
    [Privobex.BuildMaster.Web.Security.SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.ManageExtensions)]
    [CanonicalUrl("/administration/extensions")]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.PageTitle("Extensions Overview")]
    [AlternateUrl("/Administration/Extensions/Overview.aspx", RedirectType = RedirectType.Temporary)]
    [Tag("extensibility")]
    internal sealed class OverviewPage : CanonicalPageBase
    {
        /// <summary>
        /// Base URL of this page; tiles and the update-all button pass it to the install page as
        /// the place to come back to.
        /// </summary>
        public static string BuildUrl() => CommonBuildMasterPageBase.BuildBaseUrl<OverviewPage>();
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        protected override void CreateChildControls()
        {
            // Each visit to this page turns the extension update reminder off.
            CoreExConfig.ExtensionUpdateCheck_ShowReminder = false;

            IDictionary<string, ExtensionDownloader.Gallery.GalleryExtensionInfo> availableExtensions;
            // Any exception from the gallery call is treated as the gallery being unreachable, and
            // a null dictionary is the marker for that state below.
            try
            {
                var updateInfo = ExtensionDownloader.Gallery.GetAvailableUpdates(true, false);
                availableExtensions = updateInfo.Extensions;
            }
            catch (Exception)
            {
                availableExtensions = null;
            }
            // Every later query and every visibility switch branches on this flag.
            bool isGalleryAvailable = availableExtensions != null;

            // Installed extensions, excluding the built-in summary entry and names ending in
            // ".dll", that ExtensionsManager also lists under exactly the same name. The
            // isGalleryAvailable test makes this empty when the gallery failed, so the queries
            // below never call ContainsKey on a null dictionary. The inner lookup runs again for
            // each element on every enumeration.
            var loadedExtensions =
                from extension in ExtensionDownloader.Gallery.GetInstalledExtensions().Values
                where isGalleryAvailable && extension.Summary != "Built-in Extensions"
                where !extension.Name.EndsWith(".dll")
                where (from bmx in ExtensionsManager.GetExtensions()
                       where bmx.Name == extension.Name
                       select bmx).Any()
                select extension;

            // Custom means installed but unknown to the gallery, so there is no update to compare
            // against.
            var customExtensions = from extension in loadedExtensions
                                   where !availableExtensions.ContainsKey(extension.Name)
                                   select extension;

            // For example, installed 1.2 against gallery 1.3 lands here, while installed 1.3
            // against gallery 1.3 does not.
            var updateableExtensions = from extension in loadedExtensions
                                       where availableExtensions.ContainsKey(extension.Name) &&
                                             availableExtensions[extension.Name].Version > extension.Version
                                       select extension;

            // What remains is gallery-known extensions whose gallery version is not greater than
            // the installed one.
            var upToDateExtensions = loadedExtensions.Except(updateableExtensions).Except(customExtensions);
            // Gallery entries whose name matches no installed extension, ignoring case; the
            // empty-dictionary fallback yields nothing when the gallery is down.
            var availableExtensionsNotInstalled =
                from e in (availableExtensions ?? new Dictionary<string, ExtensionDownloader.Gallery.GalleryExtensionInfo>()).Values
                where (from le in loadedExtensions select le.Name).Contains(e.Name, StringComparer.OrdinalIgnoreCase) == false
                select e;

            var installedExtensionsDiv = new Div
            {
                Controls =
                {
                    new InstalledExtensionGrouping
                    {
                        // UpdatesAvailable is set only on this group; the other two leave it null,
                        // and that value is passed on to the configure page URL.
                        Title = "Updates Available",
                        Extensions = updateableExtensions,
                        UpdatesAvailable = true
                    },
                    new InstalledExtensionGrouping
                    {
                        Title = "Up-to-Date Extensions",
                        Extensions = upToDateExtensions
                    },
                    new InstalledExtensionGrouping
                    {
                        Title = "Custom Extensions",
                        Extensions = customExtensions
                    },
                    new UninclusedExtensionGrouping
                    {
                        Title = "Extension Load Errors",
                        Extensions = from e in ExtensionsManager.GetExtensions()
                                     where !e.LoadResult.Loaded
                                     select e
                    }
                }
            };

            // Hidden without the gallery; the groupings below are added only when it is available,
            // so in that case the div holds just its heading.
            var availableExtensionsDiv = new Div(new H2("Available Extensions"))
            {
                Visible = isGalleryAvailable
            };

            if (isGalleryAvailable)
            {
                // Each grouping receives the full not-installed list and filters it by its own
                // tags, so an extension tagged both "java" and "cloud" appears under both
                // headings.
                availableExtensionsDiv.Controls.Add(
                    new ExtensionGrouping
                    {
                        Title = "Source Control Providers",
                        Tags = { "source-control" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = "Issue Tracking Providers",
                        Tags = { "issue-tracking" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = "Database Providers",
                        Tags = { "databases" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = "Cloud Integration",
                        Tags = { "cloud" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = "Java",
                        Tags = { "java" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = ".NET and Windows Tools",
                        Tags = { ".net", "windows" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = "Unit Testing and Static Analysis",
                        Tags = { "unit-tests", "static-analysis" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    },
                    new ExtensionGrouping
                    {
                        Title = "Continuous Integration",
                        Tags = { "continuous-integration" },
                        AvailableExtensions = availableExtensionsNotInstalled
                    }
                );

                // add a default grouping at the bottom for anything that doesn't match a grouping above
                var missingExtensions = availableExtensionsNotInstalled.Except(
                    availableExtensionsDiv.Controls.OfType<ExtensionGrouping>().SelectMany(ctl => ctl.Extensions),
                    GalleryExtensionNameComparer.NameOrdinalIgnoreCase
                ).ToList();

                // This grouping has no tags, so its Extensions returns everything it is given. It
                // must be added after missingExtensions is computed and materialised by ToList;
                // added earlier, the OfType scan would include it, and because it returns every
                // entry, nothing would be left over. Example: with gallery entries tagged "java",
                // "cloud" and "misc", only the "misc" one lands here.
                availableExtensionsDiv.Controls.Add(new ExtensionGrouping
                {
                    Title = "Miscellaneous Extensions",
                    AvailableExtensions = missingExtensions,
                });
            }

            // Order on the page: back link, heading, gallery warning (shown only when the gallery
            // failed), installed groups, then available groups.
            MainContent.Add(
                new GoBackToAdminLink(),
                new PageHeading
                {
                    Title = "Extensions Overview",
                    Description = "An extension adds new functionality or integration to BuildMaster. For example, many extensions add new Actions or Providers for Source Control/Issue Tracking systems to BuildMaster."
                },
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Visible = !isGalleryAvailable,
                    Controls =
                    {
                        new Span("The BuildMaster Extension Gallery could not be contacted. You may visit "),
                        new A("gallery.example/buildmaster/extensions")
                        {
                            Href = "http://gallery.example/buildmaster/extensions",
                            Target = "_blank"
                        },
                        new Span(" to download and install extensions manually.")
                    }
                },
                installedExtensionsDiv,
                availableExtensionsDiv
            );
        }

        /// <summary>
        /// Tile group for gallery extensions that are not installed; a group whose filter leaves
        /// nothing renders no heading and no tiles.
        /// </summary>
        private sealed class ExtensionGrouping : Div
        {
            public ExtensionGrouping()
            {
                // Tags is fixed at construction, so collection initialisers such as Tags = {
                // "java" } add to this list rather than replacing it.
                this.Tags = new List<string>();
            }

            public string Title { get; set; }

            public ICollection<string> Tags { get; private set; }

            public IEnumerable<ExtensionDownloader.Gallery.GalleryExtensionInfo> AvailableExtensions { get; set; }

            /// <summary>
            /// With no tags, the whole AvailableExtensions sequence is returned unchanged.
            /// Otherwise an extension matches if any one of its tags equals any grouping tag,
            /// ignoring case, so ".NET" matches the ".net" grouping.
            /// </summary>
            public IEnumerable<ExtensionDownloader.Gallery.GalleryExtensionInfo> Extensions
            {
                get
                {
                    if (!this.Tags.Any())
                        return this.AvailableExtensions;

                    return from e in this.AvailableExtensions
                           where e.Tags.Any(tag => this.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase))
                           select e;
                }
            }

            protected override void CreateChildControls()
            {
                // Extensions is a lazy query, so this check and the loop below each run the filter
                // again.
                if (!this.Extensions.Any())
                    return;

                this.Controls.Add(new H1(this.Title));
                foreach (var extension in this.Extensions)
                {
                    // Tiles open the install page in a modal dialog, which returns to this
                    // overview.
                    this.Controls.Add(new ExtensionTile()
                    {
                        Extension = extension,
                        OpenInModal = true,
                        Href = InstallExtensionsPage.BuildUrl(extension.Name, OverviewPage.BuildUrl(), true),
                    });
                }
                this.Controls.Add(new ClearingElement());
            }
        }

        /// <summary>
        /// Tile group for installed extensions; tiles link to the configure page and open by normal
        /// navigation, because OpenInModal stays false.
        /// </summary>
        private sealed class InstalledExtensionGrouping : Div
        {
            public string Title { get; set; }

            public bool? UpdatesAvailable { get; set; }

            public IEnumerable<ExtensionDownloader.Gallery.ExtensionInfo> Extensions { get; set; }

            protected override void CreateChildControls()
            {
                // A null or empty sequence renders nothing at all, not even the heading.
                if (this.Extensions == null || !this.Extensions.Any())
                    return;

                this.Controls.Add(new H1(this.Title));

                foreach (var extension in this.Extensions)
                {
                    this.Controls.Add(new ExtensionTile()
                    {
                        Extension = extension,
                        Href = ConfigureExtensionPage.BuildUrl(extension.Name, this.UpdatesAvailable)
                    });
                }

                // The bulk button appears only in the update group and only when it has two or
                // more extensions; a single update is reached through its tile. Count() runs the
                // underlying query again.
                if (this.UpdatesAvailable == true && this.Extensions.Count() > 1)
                {
                    this.Controls.Add(
                        new ActionButtonContainer(
                            new OpenModalButtonLink()
                            {
                                InnerText = $"Update All Extensions ({this.Extensions.Count()})",
                                Href = InstallExtensionsPage.BuildUrl(this.Extensions.Select(e => e.Name), OverviewPage.BuildUrl(), true),
                            }
                        )
                    );
                }

                this.Controls.Add(new ClearingElement());
            }
        }

        /// <summary>
        /// Tile group for extensions whose LoadResult reports a failed load; it does not depend on
        /// the gallery.
        /// </summary>
        private sealed class UninclusedExtensionGrouping : Div
        {
            public string Title { get; set; }

            public bool? UpdatesAvailable { get; set; }

            public IEnumerable<BuildMasterExtension> Extensions { get; set; }

            protected override void CreateChildControls()
            {
                if (this.Extensions == null || !this.Extensions.Any())
                    return;

                this.Controls.Add(new H1(this.Title));

                foreach (var extension in this.Extensions)
                {
                    this.Controls.Add(new UninclusedExtensionTile(extension));
                }
                this.Controls.Add(new ClearingElement());
            }
        }

        /// <summary>
        /// Error tile for an extension that failed to load; clicking it opens the delete page for
        /// that extension's file.
        /// </summary>
        private class UninclusedExtensionTile : A
        {
            public UninclusedExtensionTile(BuildMasterExtension ext)
            {
                // The constructor reads ext.Path at once, so a null extension is rejected up
                // front.
                if (ext == null)
                    throw new ArgumentNullException(nameof(ext));

                this.Extension = ext;

                this.Class = "extension-tile white-box padded-box";
                this.Attributes.Add("title", "Click here to delete this extension...");
                // A null Path becomes "", so both the file name and the path passed on are then
                // empty.
                this.Href = DeleteExtensionPage.BuildUrl(System.IO.Path.GetFileName(ext.Path ?? ""), ext.Path);
                // The dialog script is included and an ID ensured during PreRender, before
                // rendering, so the onclick handler can call it.
                this.PreRender += (s, e) =>
                {
                    this.IncludeClientResourceInPage(PrivobexLibCR.inedojq.inedojq_frameddialog);
                    this.EnsureID();
                };
            }

            public BuildMasterExtension Extension { get; private set; }

            protected override void CreateChildControls()
            {
                // Shows a 64-pixel error status icon, the file name, and the load exception
                // messages joined by ", "; two exceptions with messages "A" and "B" show as "A,
                // B".
                this.Controls.Add(
                    new StatusImage()
                    {
                        Status = StatusImage.Statuses.Error,
                        Size = Unit.Pixel(64)
                    },
                    new H2(System.IO.Path.GetFileName(this.Extension.Path ?? "")),
                    new Div(new Span(string.Join(", ", this.Extension.LoadResult.LoadExceptions.Select(ex => ex.Message).ToArray())))
                );
            }
            protected override void AddAttributesToRender(HtmlTextWriter writer)
            {
                // This tile always opens in the framed dialog; returning false stops the browser
                // from following the href as well.
                this.Attributes["onclick"] = @"$.inedojq_frameddialog(this.href,{ resizable: true });return false;";

                base.AddAttributesToRender(writer);
            }
        }

        /// <summary>
        /// Clickable tile for a gallery or installed extension, showing its logo, name, summary and
        /// version.
        /// </summary>
        private class ExtensionTile : A
        {
            public ExtensionTile()
            {
                this.Class = "extension-tile white-box padded-box";
                this.Attributes.Add("title", "Click here to install/configure this extension...");
                // As in the error tile, the dialog script and a stable ID are set up during
                // PreRender, before any onclick can refer to them.
                this.PreRender += (s, e) =>
                {
                    this.IncludeClientResourceInPage(PrivobexLibCR.inedojq.inedojq_frameddialog);
                    this.EnsureID();
                };
            }

            public ExtensionDownloader.Gallery.ExtensionInfo Extension { get; set; }

            public bool OpenInModal { get; set; }

            protected override void CreateChildControls()
            {
                this.Controls.Add(
                    new Img()
                    {
                        Src = CoreExConfig.IntegrationUrl + this.Extension.ExtensionLogoRelativeUrl
                    },
                    new H2(this.Extension.Name),
                    new Div(
                       new Span(this.Extension.Summary),
                       new Span
                       {
                           Class = "version",
                           InnerHtml = "Version: <strong>" + this.Extension.Version + "</strong>"
                       }
                   )
                );
            }

            protected override void AddAttributesToRender(HtmlTextWriter writer)
            {
                // Only modal tiles get the script handler; the others stay plain links that
                // navigate normally.
                if (this.OpenInModal)
                {
                    this.Attributes["onclick"] = @"$.inedojq_frameddialog(this.href,{ resizable: true });return false;";
                }

                base.AddAttributesToRender(writer);
            }
        }

        /// <summary>
        /// Compares gallery entries by Name alone, ignoring case; the missing-extension computation
        /// uses it so that entries from the tagged groups count as the same as entries in the full
        /// list.
        /// </summary>
        private abstract class GalleryExtensionNameComparer : IEqualityComparer<ExtensionDownloader.Gallery.GalleryExtensionInfo>
        {
            public abstract bool Equals(ExtensionDownloader.Gallery.GalleryExtensionInfo x, ExtensionDownloader.Gallery.GalleryExtensionInfo y);

            public abstract int GetHashCode(ExtensionDownloader.Gallery.GalleryExtensionInfo obj);

            /// <summary>
            /// The protected constructor and the private nested subclass mean the shared
            /// NameOrdinalIgnoreCase instance is the only way to get one.
            /// </summary>
            protected GalleryExtensionNameComparer()
            {
            }

            public static readonly IEqualityComparer<ExtensionDownloader.Gallery.GalleryExtensionInfo> NameOrdinalIgnoreCase = new OrdinalIgnoreCaseComparer();

            private sealed class OrdinalIgnoreCaseComparer : GalleryExtensionNameComparer
            {
                public override bool Equals(ExtensionDownloader.Gallery.GalleryExtensionInfo x, ExtensionDownloader.Gallery.GalleryExtensionInfo y)
                {
                    return InternalEquals(x, y);
                }

                public override int GetHashCode(ExtensionDownloader.Gallery.GalleryExtensionInfo obj)
                {
                    // Hashing with the same case-insensitive comparer keeps hashes in line with
                    // Equals, so "Foo" and "foo" land in the same bucket.
                    return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
                }

                private static bool InternalEquals(ExtensionDownloader.Gallery.GalleryExtensionInfo x, ExtensionDownloader.Gallery.GalleryExtensionInfo y)
                {
                    // Same reference, including both null, is equal; exactly one null is unequal;
                    // otherwise names are compared.
                    if (ReferenceEquals(x, y))
                        return true;
                    if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                        return false;

                    return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                }
            }
        }
    }
}
