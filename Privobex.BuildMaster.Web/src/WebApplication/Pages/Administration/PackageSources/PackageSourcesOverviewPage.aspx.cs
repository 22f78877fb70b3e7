/*
 * Lists all package sources in a table sorted by name, with per-row links to the edit and delete
 * modals and a tab to switch to container sources. A warning box offers to create a "Templates"
 * source and is shown only when no source has exactly that name; its button calls the AJAX method
 * CreateTemplatesSource and refreshes the page on close. The create button opens the edit modal
 * and refreshes the table on close.
 */
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using System.Linq;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.PackageSources
{
    [CanonicalUrl("/administration/package-sources")]
    [PageTitle("Package Sources")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePackageSources)]
    internal sealed class PackageSourcesOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<PackageSourcesOverviewPage>();

        protected override void CreateChildControls()
        {
            // The list is materialized once and reused for the rows, the empty-table row and the
            // Templates check.
            var sources = new DB.Context(false).PackageSources_GetPackageSources().OrderBy(s => s.PackageSource_Name).ToList();
            var table = new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    "Feed URL",
                    "Credentials",
                    new StyledTableHeaderCell(" ") { Style = "width: 130px;" }
                ),
                sources.Select(k => new StyledTableRow(
                    k.PackageSource_Name,
                    k.Feed_Url,
                    AH.CoalesceString(k.Credential_Name, "(anonymous)"),
                    new ActionButtonContainer(
                        new ModalHyperLink(EditPackageSourcePage.BuildUrl(k.PackageSource_Id), "edit"),
                        " | ",
                        new ModalHyperLink(DeletePackageSourcePage.BuildUrl(k.PackageSource_Id), "delete")
                    )
                )),
                new StyledTableRow(new StyledTableCell("There are no package sources configured in the system."){ ColumnSpan = 4 }) { Visible = !sources.Any() }
            );

            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    new SolidTabs(
                        new Tab("Package Sources", BuildUrl(), true),
                        new Tab("Container Sources", ContainerSources.ContainerSourcesOverviewPage.BuildUrl(), false)
                    ),
                    new InfoBox(
                        InfoBoxType.Warning,
                        "There is no package source named \"Templates\". You won't be able to create templatized applications from Privobex's freely available template library, or use own internal templates.",
                        new ActionButtonContainer(
                            new ActionButtonLink(ActionHandlerDirective.CreateAsync(CreateTemplatesSource), "Create \"Templates\" Package Source") { RefreshOnClose = true }
                        )
                    )
                    { Visible = !sources.Any(s => s.PackageSource_Name.Equals("Templates", System.StringComparison.Ordinal)) },
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(EditPackageSourcePage.BuildUrl(), "Create Package Source")
                        {
                            UpdateOnClose = table
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Runs as an AJAX callback from the warning box's button; the page refresh after the call
        /// hides the warning once the source exists.
        /// </summary>
        [AjaxMethod]
        private static async Task CreateTemplatesSource()
        {
            await ProGetClient.EnsureTemplatesSourceAsync();
        }
    }
}
