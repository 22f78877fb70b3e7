/*
 * Renders two application pages for configuration files: a deployment history table that can be
 * filtered by file, server and row count, and an overview that lists the files. The history page
 * reads its optional query-string filters, builds the table through GetDeployments, and fills
 * three dropdowns. The same Select instances go both into a SimpleFilter in the head content and
 * into the navigation banner. Each table row shows the file and version, the target path and
 * server, who or what deployed it, and the time. The overview page shows the file list only to
 * users who may view configuration files, and a message otherwise.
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
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [SecuredTaskRequired(BuildMasterSecuredTask.ConfigFiles_DeployInstance)]
    [PageTitle("Configuration File Deployment History")]
    [ApplicationCanonicalUrl("/configuration-files/deployment-history")]
    internal sealed class ConfigurationFileDeploymentHistoryPage : ApplicationPageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ConfigurationFileId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }

        /// <summary>
        /// Kept as a string so the value "all" can be accepted alongside numeric limits.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        /// <summary>
        /// Only the file and server filters go into the URL, so a page opened this way falls back
        /// to the default limit of 25.
        /// </summary>
        public static string BuildUrl(int applicationId, int? configurationFileId = null, int? serverId = null)
        {
            return BuildBaseUrl<ConfigurationFileDeploymentHistoryPage>(applicationId, Arg("ConfigurationFileId", configurationFileId), Arg("ServerId", serverId));
        }

        protected override void CreateChildControls()
        {
            var applicationId = this.ApplicationId;
            var configurationFileId = ConfigurationFileId;
            var serverId = ServerId;
            int? count;
            // "all" passes a null File_Count to the query. Otherwise, whenever AH.ParseInt yields
            // null the limit is 25, while "100" gives 100.
            if (Count == "all")
                count = null;
            else
                count = AH.ParseInt(Count) ?? 25;

            var table = GetDeployments(applicationId, configurationFileId, serverId, count);
            
            // Materialized with ToList because the list is enumerated twice by the self-join
            // below.
            var configFiles = DB.ConfigurationFiles_GetConfigurationFiles(Application_Id: this.ApplicationId).ConfigurationFiles_Extended.ToList();
            // Joins the list with itself on the display name (the file name, or the path when the
            // name is null), ignoring case, to count how many files share each name. For example,
            // "web.config" and "Web.config" in two deployables each get Count 2.
            var files = configFiles.GroupJoin(
                             configFiles,
                             c1 => c1.ConfigurationFile_Name ?? c1.FilePath_Text,
                             c2 => c2.ConfigurationFile_Name ?? c2.FilePath_Text,
                             (c1, c2) => new { Cfg = c1, Count = c2.Count() },
                             StringComparer.OrdinalIgnoreCase
                         );

            var countSelect = new Select(new Option("25"), new Option("50"), new Option("100"), new Option("250"), new Option("500"), new Option("1000"), new Option("all", "all"));
            // Lists only active servers. The "any" option carries an empty value, so no server
            // filter is applied.
            var serverSelect = new Select(new Option("any", ""), DB.Servers_GetServers(IncludeInactive_Indicator: Privobex.Data.YNIndicator.No).Select(s => new Option(s.Server_Name, s.Server_Id.ToString())));
            // Options are sorted by display name, then by deployable. Names that occur more than
            // once get the deployable name appended in parentheses so the entries can be told
            // apart, and each option's value is the file id.
            var fileSelect = new Select(new Option("any", ""), files.OrderBy(c => c.Cfg.ConfigurationFile_Name ?? c.Cfg.FilePath_Text).ThenBy(c => c.Cfg.Deployable_Name).Select(c => new Option((c.Cfg.ConfigurationFile_Name ?? c.Cfg.FilePath_Text) + (c.Count > 1 ? "(" + c.Cfg.Deployable_Name + ")" : string.Empty), c.Cfg.ConfigurationFile_Id.ToString())));

            // The filter keys match the query-string property names, so a selection comes back as
            // ConfigurationFileId, ServerId or Count on the next request.
            this.HeadContent.Add(
                new SimpleFilter(table)
                {
                    { "Count", countSelect },
                    { "ConfigurationFileId", fileSelect },
                    { "ServerId", serverSelect }
                }
            );

            // The banner holds the same Select objects that the SimpleFilter uses, so the
            // dropdowns the user sees are the ones that drive the filter.
            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId,
                    this.Title,
                    new BannerSection("Count:", countSelect),
                    new BannerSection("File:", fileSelect),
                    new BannerSection("Server:", serverSelect)
                )
                { { "Configuration Files", Applications.Configuration.ConfigurationFileOverviewPage.BuildUrl(this.ApplicationId) } },
                new ContentContainer(table)
            );
        }

        private static StyledTable GetDeployments(int applicationId, int? configurationFileId = null, int? serverId = null, int? count = null)
        {
            const BuildMasterSecuredTask sourceTask = BuildMasterSecuredTask.ConfigFiles_DeployInstance;
            // The permission is checked here too, scoped only to the application, and a
            // SecurityException is thrown if the user lacks it.
            if (!WebUserContext.CanPerformTask(sourceTask, null, applicationId, null, null))
                throw new SecurityException();

            IList<ConfigurationFileDeployments_Extended> deployments = DB.ConfigurationFiles_GetConfigurationFileDeployments(
                applicationId,
                configurationFileId,
                Server_Id: serverId,
                File_Count: count
            );

            var table = new StyledTable(new StyledTableHeaderRow("File", "Deployed To", "Deployed By", "Date"))
            {
                ID = "tblDeployments"
            };
            foreach (var d in deployments)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            d.ConfigurationFile_Name ?? d.FilePath_Text,
                            " v",
                            d.Version_Number
                        ),
                        new StyledTableCell(
                            d.DeployedTo_Path,
                            new LiteralControl("<br/>"),
                            "on " + d.Server_Name + Util.ConcatNE(" (", d.Environment_Name, ")")
                        ),
                        GetDeployedByControl(d),
                        WUtil.FormatUtcDateTime(d.DeployedOn_Date)
                    )
                );
            }
            // A row count of one means only the header row exists. The placeholder spans all four
            // header columns.
            if (table.Rows.Count == 1)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no deployments to display.")
                        {
                            ColumnSpan = 4
                        }
                    )
                );
            }

            return table;
        }
        /// <summary>
        /// Deployments tied to an execution link to its details page, labeled with the release name
        /// and build number and secured by Executions_ViewInstance. Other deployments show only the
        /// user name.
        /// </summary>
        private static Control GetDeployedByControl(ConfigurationFileDeployments_Extended deployment)
        {
            if (deployment.Execution_Id != null)
            {
                var lnk = new SecuredLink()
                {
                    Text = deployment.Release_Name + " Build " + deployment.Build_Number,
                    Tasks = new[] { BuildMasterSecuredTask.Executions_ViewInstance },
                    ApplicationId = deployment.Application_Id,
                    NavigateUrl = ExecutionDetailsPage.BuildUrl(deployment.Execution_Id.Value)
                };

                return lnk;
            }

            return new Span(deployment.DeployedBy_User_Name);
        }
    }

    internal sealed class ConfigurationFileOverviewPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<ConfigurationFileOverviewPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            this.Title = this.ApplicationName + " Configuration Files";
            
            Control table;
            // Users without the view permission get an info message instead of the file list, and
            // the page itself still renders.
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFiles_ViewInstance, null, this.ApplicationId, null, null))
            {
                // Whether deployables are shown follows the legacy Deployables configuration
                // setting.
                table = new ConfigFileList
                {
                    ApplicationId = this.ApplicationId,
                    ShowDeployables = BuildMasterConfig.Legacy.Deployables
                };
            }
            else
            {
                table = InfoBox.Info(
                    new P("You do not have the ConfigurationFiles_ViewInstance privilege for this application.")
                );
            }

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(table)
            );
        }
    }
}
