/*
 * Builds a page that lists configuration file deployments for one application, narrowed by
 * optional file, server and row-count query arguments. CreateChildControls first gets the
 * deployment table from GetDeployments. It then builds three dropdowns for count, server and file,
 * and gives the same dropdown instances to both a SimpleFilter in the head and the navigation
 * banner. GetDeployments repeats the deploy-permission check, queries the deployments and turns
 * each one into a four-column row. GetDeployedByControl picks, per row, between a link to the
 * build execution and the plain user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Data;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    [PageTitle("Configuration File Deployment History")]
    [ApplicationCanonicalUrl("/configuration-files/deployment-history")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ConfigurationFilesDeploy)]
    internal sealed class ConfigurationFileDeploymentHistoryPage : ApplicationPageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ConfigurationFileId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        public static string BuildUrl(int applicationId, int? configurationFileId = null, int? serverId = null)
        {
            // Only the file and server go into the URL; Count is left out, so links built here
            // fall back to the default row count.
            return BuildBaseUrl<ConfigurationFileDeploymentHistoryPage>(applicationId, Arg("ConfigurationFileId", configurationFileId), Arg("ServerId", serverId));
        }
        protected override void CreateChildControls()
        {
            var applicationId = this.ApplicationId;
            int? configurationFileId = this.ConfigurationFileId;
            int? serverId = this.ServerId;

            // The conditional binds more loosely than ??, so "all" passes a null count, and any
            // other value is parsed, with 25 used when the parse yields null; Count="100" gives
            // 100.
            var deployments = GetDeployments(applicationId, configurationFileId, serverId, Count == "all" ? null : (int?)Privobex.AH.ParseInt(Count) ?? 25);

            var configFiles = DB.ConfigurationFiles_GetConfigurationFiles(this.ApplicationId).ConfigurationFiles_Extended.ToList();
            // A self GroupJoin counts, for each file, how many files (itself included) share its
            // display name, which is the name or else the path, ignoring case; files named
            // web.config and Web.config each get Count 2.
            var filteredConfigFiles = configFiles.GroupJoin(
                configFiles,
                c1 => c1.ConfigurationFile_Name ?? c1.FilePath_Text,
                c2 => c2.ConfigurationFile_Name ?? c2.FilePath_Text,
                (c1, c2) => new { Cfg = c1, Count = c2.Count() },
                StringComparer.OrdinalIgnoreCase
            );

            // Fixed row-count choices plus "all", which CreateChildControls turns into a null
            // count.
            var ddl1 = new SimpleHtml.Select(new[] { 25, 50, 100, 250, 500, 1000 }.Select(n => new SimpleHtml.Option(n.ToString())), new SimpleHtml.Option("all", "all"));

            // The "any" option carries an empty value, and only entries with the Server type code
            // are listed.
            var ddl2 = new SimpleHtml.Select(
                new SimpleHtml.Option("any", ""),
                DB.Servers_GetServers((YNIndicator)YN.No).Where(s => s.ServerType_Code == ServerTypeCodes.Server)
                    .Select(s => new SimpleHtml.Option(s.Server_Name, s.Server_Id.ToString()))
            );

            // Files whose display name is shared get their deployable name appended in parentheses
            // with no space, for example "web.config(DeployableA)", so they can be told apart; the
            // option value is always the file id.
            var ddl3 = new SimpleHtml.Select(
                new SimpleHtml.Option("any", ""),
                from c in filteredConfigFiles
                orderby (c.Cfg.ConfigurationFile_Name ?? c.Cfg.FilePath_Text), c.Cfg.Deployable_Name
                select new SimpleHtml.Option((c.Cfg.ConfigurationFile_Name ?? c.Cfg.FilePath_Text) + (c.Count > 1 ? "(" + c.Cfg.Deployable_Name + ")" : string.Empty), c.Cfg.ConfigurationFile_Id.ToString())
            );

            // The keys match the query argument names this page reads, and these same dropdown
            // instances are also placed in the banner below.
            this.HeadContent.Add(
                new SimpleFilter
                (
                    deployments
                )
                {
                    { "Count", ddl1 },
                    { "ConfigurationFileId", ddl3 },
                    { "ServerId", ddl2 },
                }
            );

            // The banner shows the three dropdowns with labels and links back to the configuration
            // file overview.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title, new BannerSection("Count:", ddl1), new BannerSection("File:", ddl3), new BannerSection("Server:", ddl2)) { { "Configuration Files", ConfigurationFileOverviewPage.BuildUrl(this.ApplicationId) } },
                new ContentContainer(deployments)
            );
        }

        private static StyledTable GetDeployments(int applicationId, int? configurationFileId = null, int? serverId = null, int? count = null)
        {
            // Checked again here for the specific application, on top of the page attribute;
            // failing it throws rather than rendering an empty table.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFilesDeploy, applicationId: applicationId))
                throw new SecurityException();

            IList<ConfigurationFileDeployments_Extended> deployments = DB.ConfigurationFiles_GetConfigurationFileDeployments(applicationId, configurationFileId, serverId: serverId, count: count);

            // Four header columns; the empty-message row below spans exactly these four.
            var tblDeployments = new StyledTable(
                new StyledTableHeaderRow("File", "Deployed To", "Deployed By", "Date")
            )
            {
                ID = "tblDeployments"
            };
            foreach (var deployment in deployments)
            {
                tblDeployments.Rows.Add(
                    new StyledTableRow
                    (
                        new StyledTableCell(deployment.ConfigurationFile_Name ?? deployment.FilePath_Text, " v", deployment.Version_Number),
                        new StyledTableCell(deployment.DeployedTo_Path, new LiteralControl("<br/>"), "on " + deployment.Server_Name + Util.ConcatNE(" (", deployment.Environment_Name, ")")),
                        GetDeployedByControl(deployment),
                        new DateTime?(deployment.DeployedOn_Date).FormatUtcDateTime(DateTimeFormat.DateAndMinutes)
                    )
                );
            }
            // A count of one means only the header row exists, so no deployment was added.
            if (tblDeployments.Rows.Count == 1)
                tblDeployments.Rows.Add(new StyledTableRow(new StyledTableCell("There are no deployments to display.") { ColumnSpan = 4 }));

            return tblDeployments;
        }

        private static Control GetDeployedByControl(ConfigurationFileDeployments_Extended deployment)
        {
            // Deployments tied to an execution link to it; the others show the DeployedBy user
            // name.
            if (deployment.Execution_Id.HasValue)
            {
                // The link text is the release name plus the build number, and the link is gated
                // on BuildsViewInstance for the deployment's own application.
                return new SecuredLink
                {
                    Text = deployment.Release_Name + " Build " + deployment.Build_Number,
                    Tasks = new[] { BuildMasterSecuredTask.BuildsViewInstance },
                    ApplicationId = deployment.Application_Id,
                    NavigateUrl = ExecutionDetailsPage.BuildUrl(deployment.Execution_Id.Value)
                };
            }

            return new SimpleHtml.Span(deployment.DeployedBy_User_Name);
        }
    }
}
