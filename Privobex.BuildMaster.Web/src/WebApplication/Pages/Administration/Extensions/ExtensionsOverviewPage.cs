/*
 * Shows installed extensions and the extensions offered by the gallery feed, for users allowed to
 * manage global configuration. CreateChildControls clears the reminder flag. It then passes the
 * installed non-core extensions to a client script entry point as initial data that has no gallery
 * details. GetExtensionsAsync, marked as an AJAX method, loads the gallery and matches it to
 * installed extensions by name through ExtensionNameComparer. It returns the installed, available
 * and warning lists, or a single error message on failure. ExtensionJsonData merges one gallery
 * entry and one installed extension into the shape that both paths send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Den;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility;
using Privobex.IO;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.PageFree.BuiltInPages;
using Htm = Privobex.Web.Controls.HtmlBuilder;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    [CanonicalUrl("/administration/extensions")]
    [PageTitle("Extensions")]

    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageGlobalConfiguration)]
    internal sealed class ExtensionsOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// These names are left out of the installed lists and out of the name set used to filter
        /// gallery entries. The check is Contains with default string equality, which is exact and
        /// case-sensitive.
        /// </summary>
        private static readonly string[] CoreExtensionNames = new[] { "BuildMaster Core Extensions", "BuildMaster Core Library", "Privobex.BuildMaster" };
        private static readonly Version MinimumProductVersion = new Version(6, 0);

        /// <summary>
        /// Read from configuration on every access.
        /// </summary>
        private static string ExtensionsUrl => BuildMasterConfig.Extensions.UpdateFeedUrl;

        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ExtensionsOverviewPage>();

        protected override void CreateChildControls()
        {
            // Opening this page turns the reminder off.
            BuildMasterConfig.Extensions.ShowReminder = false;

            // Each extension is paired with no gallery entry in this first payload. Its
            // latestVersion is therefore "-" and updateAvailable is false.
            var installedExtensions = ExtensionsManager.GetExtensions()
                .Where(e => !CoreExtensionNames.Contains(e.Name))
                .OrderBy(e => e.Name)
                .Select(e => new ExtensionJsonData(null, e))
                .ToList();

            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    new KnockoutContainer(this)
                    {
                        EntryPoint = "ExtensionsOverviewPage.Init",
                        GetInputArguments = c => new
                        {
                            containerId = c.ID,
                            installedExtensions
                        },
                        AdditionalDependencies =
                        {
                            this.GetSideBySideStyleSheetResource(),
                            PrivobexLibWebCR.knockout_modal,
                            new JavascriptResource("/resources/Scripts/urls.js")
                        }
                    }
                )
            );
        }

        [Privobex.Web.Handlers.AjaxMethod]
        public static async Task<object> GetExtensionsAsync()
        {
            try
            {
                var client = new PrivobexDenClient(ExtensionsUrl);
                // Only the names are kept, in a set that uses the comparer ignoring spaces and
                // case.
                var installedExtensions = ExtensionsManager.GetExtensions()
                    .Where(e => !CoreExtensionNames.Contains(e.Name))
                    .Select(e => e.Name)
                    .ToHashSet(ExtensionNameComparer.IgnoreSpaces);

                var availableExtensions = await client.GetExtensionsAsync(false);
                // ToDictionary throws if two gallery names compare equal under the comparer. That
                // exception, like a failed feed request, ends in the error object below.
                var availablePrivobexExtensions = availableExtensions.ToDictionary(e => e.Name, ExtensionNameComparer.IgnoreSpaces);

                // get warnings
                var warnings = GetExtensionsWarnings(installedExtensions).ToArray();

                // Gallery entries whose name matches an installed name are dropped, ignoring
                // spaces and case. "Privobex Core" and "inedocore" therefore count as the same
                // extension.
                var availableExtensionJsonData = availablePrivobexExtensions.Values
                        .Where(e => !installedExtensions.Contains(e.Name))
                        .OrderBy(e => e.Title)
                        .Select(e => new ExtensionJsonData(e, null));

                // Each non-core installed extension is paired with the gallery entry of the same
                // name. When the gallery lacks that name, GetValueOrDefault gives null, which
                // leaves latestVersion "-" and updateAvailable false.
                var installableByProductVersionExtensionJsonData = ExtensionsManager.GetExtensions()
                    .Where(e => !CoreExtensionNames.Contains(e.Name))
                    .OrderBy(e => e.Name)
                    .Select(e => new
                    {
                        privobex = e,
                        den = availablePrivobexExtensions.GetValueOrDefault(e.Name)
                    })
                    .Select(a => new ExtensionJsonData(a.den, a.privobex));

                return new
                {
                    installed = installableByProductVersionExtensionJsonData,
                    available = availableExtensionJsonData,
                    warnings
                };
            }
            catch (Exception ex)
            {
                // The caller receives an object with only an error property instead of an
                // exception.
                return new
                {
                    error = $"There was an error contacting the extension gallery: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Yields at most one message, produced only when the check fails. The caller turns the
        /// sequence into an array.
        /// </summary>
        private static IEnumerable<string> GetExtensionsWarnings(HashSet<string> installedExtensions)
        {
            // The set compares with IgnoreSpaces, so "Privobex Core" installed also satisfies this
            // check.
            if (!installedExtensions.Contains("PrivobexCore"))
            {
                yield return "The PrivobexCore extension was not loaded, most functionality will be missing. "
                    + "You can download the latest version below or online from the Privobex Den.";
            }
        }

        private sealed class ExtensionJsonData
        {
            public ExtensionJsonData(PrivobexDenExtension available, PrivobexExtension installed)
            {
                // The name comes from the installed extension first, then from the gallery entry.
                // When both are null, it becomes the file name of "(unknown)".
                this.name = installed?.Name ?? available?.Name ?? PathEx.GetFileName(installed?.Path ?? "(unknown)");
                // Uses the gallery name when there is one. Otherwise it takes the installed name
                // with spaces removed, so "Privobex Core" becomes "PrivobexCore".
                this.denName = available?.Name ?? installed?.Name?.Replace(" ", "");
                this.icon = installed?.IconUrl ?? available?.IconUrl;
                // Set to "-" when there is no gallery entry or the entry has no version.
                this.latestVersion = available?.Version?.ToString() ?? "-";
                var denDesc = installed?.Description;
                var extensionDesc = available?.Description;
                this.description = AH.CoalesceString(denDesc, extensionDesc, installed?.LoadResult?.LoadExceptions?.FirstOrDefault()?.Message);

                // Only an installed extension whose load result has a version sets these fields.
                // Otherwise loaded and updateAvailable stay false and installedVersion stays null.
                // For example, gallery version 6.1 against installed 6.0 marks an update.
                if (installed?.LoadResult.Version != null)
                {
                    this.loaded = installed.LoadResult.Loaded;
                    this.installedVersion = installed.LoadResult.Version.ToString();
                    if (available != null)
                        this.updateAvailable = available.Version > installed.LoadResult.Version;
                }
            }

            /// <summary>
            /// These lowercase property names are the member names that the serialized objects
            /// carry.
            /// </summary>
            public string name { get; }
            public string denName { get; }
            public string icon { get; }
            public string installedVersion { get; }
            public string latestVersion { get; }
            public bool updateAvailable { get; }
            public bool loaded { get; }
            public string description { get; }

            private static ExtensionVersion Convert(Version v) => v == null ? null : new ExtensionVersion(v.Major, v.Minor, v.Build);
        }

        private sealed class ExtensionNameComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// This one shared instance serves both the installed-name set and the gallery
            /// dictionary.
            /// </summary>
            public static IEqualityComparer<string> IgnoreSpaces = new ExtensionNameComparer();
            public bool Equals(string x, string y)
            {
                // Spaces are stripped before comparing, so "Privobex Core" equals "PrivobexCore".
                // GetHashCode must strip them the same way, or equal names would land in different
                // hash buckets.
                return StringComparer.OrdinalIgnoreCase.Equals(x?.Replace(" ", ""), y?.Replace(" ", ""));
            }
            public int GetHashCode(string obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.Replace(" ", ""));
            }
        }
    }
}
