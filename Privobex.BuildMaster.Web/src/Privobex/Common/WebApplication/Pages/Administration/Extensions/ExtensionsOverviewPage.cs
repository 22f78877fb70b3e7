/*
 * Renders the extensions administration page and serves its data. CreateChildControls clears the
 * update reminder flag and hands the locally installed extensions to a client script, along with
 * the URL of GetExtensionsAsync. That Ajax method queries the update feed and merges feed entries
 * with installed extensions by name, ignoring spaces and case. It also adds a warning about
 * missing legacy or core extensions and returns the installed and available lists.
 * ExtensionJsonData is the shape of each list entry, and names in CoreExtensionNames are left out
 * of the installed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.Extensibility;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.Administration)]
    [CanonicalUrl("/administration/extensions")]
    [PageTitle("Extensions")]
    internal sealed class ExtensionsOverviewPage : SharedSimplePage
    {
        /// <summary>
        /// Matched exactly and case-sensitively, and only installed extensions are filtered against
        /// this list.
        /// </summary>
        private static readonly string[] CoreExtensionNames = new[] { "BuildMaster Core Extensions", "BuildMaster Core Library", "Privobex.BuildMaster" };
        /// <summary>
        /// Feed entries whose MinimumProductVersion is below 5.1 are left out of the available
        /// list, while an entry requiring exactly 5.1 is kept.
        /// </summary>
        private static readonly Version MinimumProductVersion = new Version(5, 1);
        private static readonly OtterDenProduct OtterDenProduct = OtterDenProduct.BuildMaster;
        private static readonly string ProductLogoUrl = $"/Resources/Images/Layout/logo.svg";
        private static readonly string ProductCode = $"BM";

        private static string ExtensionsUrl => Privobex.BuildMaster.BuildMasterConfig.Extensions.UpdateFeedUrl;

        private sealed class ExtensionJsonData
        {
            /// <summary>
            /// Either argument may be null: the first render passes only installed, and feed-only
            /// entries pass only available.
            /// </summary>
            public ExtensionJsonData(OtterDenExtension available, PrivobexExtension installed)
            {
                // Prefers the installed name, then the feed name, then the file name from the
                // installed path. With both arguments null, the fallback path "(unknown)" is used.
                this.name = installed?.Name ?? available?.Name ?? Privobex.IO.PathEx.GetFileName(installed?.Path ?? "(unknown)");
                // The feed name when one exists; otherwise the installed name with spaces removed,
                // so "Git Legacy" becomes "GitLegacy".
                this.denName = available?.Name ?? installed?.Name?.Replace(" ", "");
                this.icon = installed?.IconUrl ?? available?.IconUrl;
                this.latestVersion = available?.Version?.ToString();
                this.description = AH.CoalesceString(installed?.Description, available?.Description, installed?.LoadResult?.LoadExceptions?.FirstOrDefault()?.Message);

                if (installed != null)
                {
                    if (installed.Assembly != null)
                    {
                        this.installedVersion = installed.Assembly.GetName().Version.ToString(3);
                        if (available != null)
                            this.updateAvailable = available.Version > installed.Assembly.GetName().Version;
                    }

                    if (installed.LoadResult != null)
                    {
                        // loaded stays false when there is no load result.
                        this.loaded = installed.LoadResult.Loaded;
                    }
                }
            }
            public string name { get; }
            public string denName { get; }
            public string icon { get; }
            public string installedVersion { get; }
            public string latestVersion { get; }
            public bool updateAvailable { get; }
            public bool loaded { get; }
            public string description { get; }
        }
        /// <summary>
        /// Lets names such as "Git Hub" and "github" count as the same extension by removing
        /// spaces, then comparing ordinally and ignoring case. Only the space character is removed,
        /// not other whitespace.
        /// </summary>
        private sealed class ExtensionNameComparer : IEqualityComparer<string>
        {
            public static IEqualityComparer<string> IgnoreSpaces = new ExtensionNameComparer();
            public bool Equals(string x, string y) => StringComparer.OrdinalIgnoreCase.Equals(x?.Replace(" ", ""), y?.Replace(" ", ""));
            /// <summary>
            /// Hashes the same space-stripped form, so names that are equal under Equals land in
            /// the same HashSet or dictionary bucket.
            /// </summary>
            public int GetHashCode(string obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.Replace(" ", ""));
        }

        private static object GetCreateYourOwnExtensionControls()
        {
            return new object[]
            {
                new P("The easiest way to extend BuildMaster is by creating an auto-deploying extension."),
                new P(new OpenModalButtonLink(CreateNewExtensionApplication.BuildUrl(), "Create Auto-Deploying Extension Application")),
                new H4("Tutorials"),
                new Ul (
                    new Li (
                        new A("http://vendor.example/support/tutorials/creating-an-auto-deploying-custom-extension-application?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Creating an Auto-Deploying Custom Extension Application") { Target="_blank" }
                    ),
                    new Li (
                        new A ("http://vendor.example/support/tutorials/debugging-buildmaster-extensions?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Debugging BuildMaster Extensions") { Target="_blank" }
                    ),
                    new Li (
                        new A("http://vendor.example/support/tutorials/writing-a-simple-operation-using-the-buildmaster-sdk?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Writing a Simple Operation Using the BuildMaster SDK") { Target="_blank" }
                    ),
                    new Li (
                        new A("http://vendor.example/support/tutorials/writing-a-variable-function-using-the-buildmaster-sdk?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Writing a Variable Function Using the BuildMaster SDK") { Target="_blank" }
                    ),
                    new Li (
                        new A("http://vendor.example/support/tutorials/cloning-and-patching-an-extension?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Cloning and Patching an Privobex Extension") { Target="_blank" }
                    )
                )
            };
        }
        private static void SetShowUpdateReminderFalse()
        {
            Privobex.BuildMaster.BuildMasterConfig.Extensions.ShowReminder = false;
        }
        /// <summary>
        /// Sets warning to at most one message: a legacy Git provider warning first, else a legacy
        /// GitHub one, else the core extension warning. When none applies, warning is left as
        /// passed in.
        /// </summary>
        private static void GetExtensionsWarning(HashSet<string> installedExtensions, ref string warning)
        {
            // The provider table is read only when at least one of the two legacy extensions is
            // missing.
            if (!installedExtensions.Contains("GitLegacy") || !installedExtensions.Contains("GitHubLegacy"))
            {
                var providers = new Privobex.BuildMaster.Data.DB.Context(false).Providers_GetProviders(null);
                foreach (var p in providers)
                {
                    // Matched by plain substring search in each provider's configuration text. The
                    // first matching provider ends the loop, so later providers cannot replace the
                    // message.
                    if (p.Provider_Configuration.Contains("Assembly=\"GitLegacy\"") && !installedExtensions.Contains("GitLegacy"))
                    {
                        warning = "A legacy Git provider is configured, but the GitLegacy extension is not installed. Legacy plan actions that rely on the pre-v5.6 Git extension will fail to execute.";
                        break;
                    }
                    else if (p.Provider_Configuration.Contains("Assembly=\"GitHubLegacy\"") && !installedExtensions.Contains("GitHubLegacy"))
                    {
                        warning = "A legacy GitHub provider is configured, but the GitHubLegacy extension is not installed. Legacy plan actions and issue trackers that rely on the pre-v5.6 GitHub extension will fail to execute.";
                        break;
                    }
                }
            }

            // display warning about PrivobexCore extension if not installed
            if ((warning == null) && !installedExtensions.Contains("PrivobexCore"))
            {
                // Only reached when no legacy warning was set, so a missing legacy extension hides
                // this message.
                warning = "The PrivobexCore extension was not loaded, most functionality will be missing. You can download the latest version below or online from the Privobex Den.";
            }
        }

        public static string BuildUrl() => Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<ExtensionsOverviewPage>();

        protected override void CreateChildControls()
        {
            // Opening this page clears the reminder setting before anything is rendered.
            SetShowUpdateReminderFalse();

            // Built from local data alone, without contacting the feed, so latestVersion is null
            // and updateAvailable is false in these entries.
            var installedExtensions = GetExtensions()
                .Where(e => !CoreExtensionNames.Contains(e.Name))
                .OrderBy(e => e.Name)
                .Select(e => new ExtensionJsonData(null, e))
                .ToList();

            // The client script receives the Ajax URL of GetExtensionsAsync, the initial installed
            // list, the product code and the logo URL.
            this.MainContent.Add(
                new Banner (
                    new BannerSection (
                        new Breadcrumb {
                            { "Administration", AdminOverviewBuildUrl() }
                        },
                        new H1(this.Title)
                    )
                ),
                new ContentContainer (
                    new KnockoutContainer(this) {
                        EntryPoint = "ExtensionsOverviewPage.Init",
                        GetInputArguments = c => new {
                            getExtensionsUrl = Privobex.Web.Handlers.Ajax.GetUrl(GetExtensionsAsync),
                            containerId = c.ID,
                            installed = installedExtensions,
                            productCode = ProductCode,
                            productLogoUrl = ProductLogoUrl
                        },
                        AdditionalDependencies = {
                            GetSideBySideStyleSheetResource(),
                            Privobex.Web.ClientResources.PrivobexLibWebCR.knockout_modal,
                            new Privobex.Web.ClientResources.JavascriptResource("/resources/Scripts/urls.js")
                        }
                    },
                    new TitledContainer("Create Your Own Extension", GetCreateYourOwnExtensionControls())
                )
            );
        }

        /// <summary>
        /// Returns either the merged lists or, if anything throws, an object holding only an Error
        /// message.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        public static async Task<object> GetExtensionsAsync()
        {
            try
            {
                var otterDen = new OtterDenClient(ExtensionsUrl, OtterDenProduct, typeof(ExtensionsOverviewPage).Assembly.GetName().Version);

                // Uses the space- and case-insensitive comparer so feed names like "GitLegacy"
                // match an installed "Git Legacy". This also lets the legacy checks in
                // GetExtensionsWarning find them.
                var installedExtensions = new HashSet<string>(
                    GetExtensions().Where(e => !CoreExtensionNames.Contains(e.Name)).Select(e => e.Name), 
                    ExtensionNameComparer.IgnoreSpaces
                );

                var allExtensions = await otterDen.GetExtensionsAsync();
                // Two feed entries whose names differ only in spaces or case make ToDictionary
                // throw, and the catch turns that into the error response.
                var extensionDetails = allExtensions.ToDictionary(e => e.Name, ExtensionNameComparer.IgnoreSpaces);

                string warning = null;
                GetExtensionsWarning(installedExtensions, ref warning);

                // Installed entries are joined to their feed entry by name, or get null when the
                // feed has none. This join is what fills latestVersion and updateAvailable.
                return new
                {
                    installed = GetExtensions()
                        .Where(e => !CoreExtensionNames.Contains(e.Name))
                        .OrderBy(e => e.Name)
                        .Select(e => new ExtensionJsonData(extensionDetails.GetValueOrDefault(e.Name), e)),

                    available = from e in extensionDetails.Values
                                where !installedExtensions.Contains(e.Name)
                                where e.MinimumProductVersion >= MinimumProductVersion
                                orderby e.Name
                                select new ExtensionJsonData(e, null),

                    warning
                };
            }
            catch (Exception ex)
            {
                // Feed, database and duplicate-name failures all end up here, and only the
                // exception message is shown.
                return new { Error = "There was an error contacting the extension gallery: " + ex.Message };
            }
        }
    }
}
