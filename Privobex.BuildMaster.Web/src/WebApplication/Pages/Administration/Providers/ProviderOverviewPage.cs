/*
 * Lists the configured providers of one type, chosen by the ProviderTypeCode query argument, as a
 * table with edit and delete buttons on each row and a create button at the bottom. The type code
 * is validated first, then used for the title, the database query, the extra page tag, the
 * selected tab and the deprecation notice that is shown. The create, edit and delete modals all
 * refresh the provider table when they close. A row shows its server's name only when that
 * server's id is greater than the execution server's id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Common;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers
{
    /// <summary>
    /// Page allowing the user to configure issue tracking and source control.
    /// </summary>
    [CanonicalUrl("/administration/providers"), AlternateUrl("/administration/providers/overview", RedirectType = RedirectType.Moved301)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Admin_ConfigureBuildMaster)]
    [Tag("source-control")]
    [Tag("issue-tracking")]
    [Tag("configuration")]
    [LicenseNotRequired]
    internal sealed class ProviderOverviewPage : BuildMasterPage
    {
        /// <summary>
        /// Adds one tag for the current type: source-control or issue-tracking for the two known
        /// codes, and databases for any other code. Distinct drops the duplicate when the class
        /// attributes already carry the same tag.
        /// </summary>
        protected override IEnumerable<string> GetTags() => base.GetTags().Concat(new[] { this.ProviderTypeCode == ProviderTypes.SourceControl ? "source-control" : this.ProviderTypeCode == ProviderTypes.IssueTracking ? "issue-tracking" : "databases"}).Distinct();

        /// <summary>
        /// Required query argument, checked by ProviderTypes.Validate before the page uses it.
        /// </summary>
        [QueryStringArgument]
        public string ProviderTypeCode { get; set; }

        public static string BuildUrl(string providerTypeCode)
        {
            return HttpArgumentProvider.BuildUrl<ProviderOverviewPage>(Arg("ProviderTypeCode", providerTypeCode));
        }

        protected override void CreateChildControls()
        {
            // The code is checked before it reaches the title and the provider query.
            ProviderTypes.Validate(this.ProviderTypeCode);
            this.Title = ProviderTypes.GetName(this.ProviderTypeCode) + " Providers";

            var providerType = this.ProviderTypeCode;
            // ToList reads the rows once, and the loop below adds one table row per provider.
            var providers = DB.Providers_GetProviders(providerType, null, null).ToList();

            // The table starts with its header row, which the empty check below counts.
            var tblProviders = new StyledTable(
                new StyledTableHeaderRow("Provider", new StyledTableHeaderCell())
                )
            {
                ID = "tblProviders"
            };

            // Opens the picker of provider types for this code; closing it refreshes the table.
            var openModalAddProvider = new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink
            {
                Href = SelectNewProviderTypePage.BuildUrl(this.ProviderTypeCode),
                InnerText = "Create New " + ProviderTypes.GetName(this.ProviderTypeCode) + " Provider",
                UpdateOnClose = tblProviders,
                ModalWidth = 750,
                ModalHeight = 600
            };

            foreach (var providerEntry in providers)
            {
                // Stays empty if the lookup fails or finds no server.
                var serverName = string.Empty;
                // Any exception from the server lookup is swallowed, so one failing lookup does
                // not stop the rest of the list from rendering.
                try
                {
                    // A provider with no server id falls back to the execution server's id for the
                    // lookup.
                    int serverId = providerEntry.ExecuteOn_Server_Id ?? (int) ServerId.ExecutionServer;
                    var server = DB.Servers_GetServer(serverId).Servers.FirstOrDefault();
                    if (server != null)
                        serverName = server.Server_Name;
                }
                catch
                {
                } 
                // The server suffix appears only when the effective server id is greater than the
                // execution server's id. For example, a null ExecuteOn_Server_Id falls back to
                // that id, is not greater, and adds no suffix.
                tblProviders.Rows.Add(new StyledTableRow(
                    new StyledTableCell(
                        new B(providerEntry.Provider_Name), 
                        (providerEntry.ExecuteOn_Server_Id ?? (int)ServerId.ExecutionServer) > (int)ServerId.ExecutionServer
                            ? " ("+serverName+")"
                            : string.Empty, 
                        new LiteralControl("<br/>"), 
                        providerEntry.Provider_Description ?? (string.Empty)
                    ),
                    new ActionButtonContainer(
                        new Privobex.BuildMaster.Web.Controls.SmallEditButton
                        {
                            Href = EditProviderPage.BuildUrl(providerEntry.Provider_Id),
                            UpdateOnClose = tblProviders,
                            ModalWidth = 750,
                            ModalHeight = 600
                        },                       
                        new Privobex.BuildMaster.Web.Controls.SmallDeleteButton
                        {
                            Href = DeleteProviderPage.BuildUrl(providerEntry.Provider_Id),
                            UpdateOnClose = tblProviders,
                            ModalHeight = 240
                        }
                    )
                ));
            }

            // When no provider was found, only the header row is present, so a placeholder row
            // spanning both columns is added.
            if (tblProviders.Rows.Count == 1)
            {
                tblProviders.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no providers configured.")
                        {
                            ColumnSpan = 2
                        }
                    )
                );
            }

            // The create button always goes in the last row, after either the providers or the
            // placeholder.
            tblProviders.Rows.Add(
                new StyledTableRow(
                    new StyledTableCell(
                        new ActionButtonContainer(openModalAddProvider)
                    )
                    {
                        ColumnSpan = 2
                    }
                )
            );

            // Each tab links back to this page with its own type code and is marked selected when
            // that code matches the current one. Each deprecation notice is visible only for its
            // matching type.
            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    this.Title
                },
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Source Control", BuildUrl(ProviderTypes.SourceControl), this.ProviderTypeCode == ProviderTypes.SourceControl),
                        new Tab("Issue Tracking", BuildUrl(ProviderTypes.IssueTracking), this.ProviderTypeCode == ProviderTypes.IssueTracking)
                    ),
                    new InfoBox(new P("Source Control Providers have been deprecated in favor of using tool-specific operations, such as Svn-Checkout and Git-GetSource."))
                    {
                        Visible = (this.ProviderTypeCode == ProviderTypes.SourceControl)
                    },
                    new InfoBox(new P("Issue Tracking Providers have been deprecated in favor of using tool-specific operations (such as JIRA::Create-Issue) and issue sources."))
                    {
                        Visible = (this.ProviderTypeCode == ProviderTypes.IssueTracking)
                    },
                    tblProviders
                )
            );
        }

        private string GetPageDescription()
        {
            if (this.ProviderTypeCode == ProviderTypes.SourceControl)
            {
                return "These providers allow BuildMaster to integrate with various source control platforms to facilitate automated builds.";
            }
            else if (this.ProviderTypeCode == ProviderTypes.IssueTracking)
            {
                return "These providers allow BuildMaster to integrate with various issue tracking systems to tie issues to your releases.";
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
