/*
 * Shows deployment history for an application's configuration files. Every load first fills
 * configFiles, since getConfigFileName reads it whenever it builds a display name. The file and
 * server filter lists are filled only on the first request. After that, every load queries
 * deployments using the selected file, server and count filters and adds one table row per
 * returned deployment. Each filter's selected value is parsed as an integer and passed through
 * Util.NullIf against 0 before the query.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Web.Controls;
using ViewConfigurationFilePage = Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles.ViewConfigurationFilePage;
using ExecutionDetailsPage = Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionDetailsPage;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("configuration-files")]
    [Tag("deployments")]
    public class DeploymentHistory : HereticalConfigFilePageBase
    {
        /// <summary>
        /// Holds the application's configuration file rows for the current request only;
        /// getConfigFileName needs it to find files that share a path.
        /// </summary>
        private DataTable configFiles;
        protected FilterString ctlFilter;
        protected ListSnippet ctlFilter_Count;
        protected ListSnippet ctlFilter_File;
        protected ListSnippet ctlFilter_Server;
        protected BuildMasterStyledTable tblDeploymentHistory;

        /// <summary>
        /// Opening this page requires only the right to view configuration files; deployment rights
        /// are not needed.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ConfigurationFile_ViewFiles };
            }
        }

        public DeploymentHistory()
        {
            this.Load += this.DeploymentHistory_Load;
        }

        private void DeploymentHistory_Load(object sender, EventArgs e)
        {
            // This is loaded on every request, postbacks included, because the history rows built
            // later also go through getConfigFileName.
            configFiles = StoredProcs.ConfigurationFiles_GetConfigurationFiles(this.ApplicationId, null, global::Privobex.Data.YNIndicator.Yes).ExecuteDataTable();

            // The filter lists are not refilled on postback, so the user's current selections
            // drive the history query below.
            if (!this.IsPostBack)
            {
                foreach (DataRow row in configFiles.Rows)
                {
                    // Inactive files are hidden unless it is the file this page was opened for, so
                    // that file can always be selected.
                    if (row["Active_Indicator"].Equals(Domains.YN.No) && !row["ConfigurationFile_Id"].Equals(this.ConfigurationFileId))
                        continue;

                    // Only the row for the file the page was opened for is marked selected, so the
                    // first history query is filtered to that file.
                    ctlFilter_File.Items.Add(new ListSnippetItem
                    {
                        Text = getConfigFileName(row["FilePath_Text"], row["Deployable_Name"]),
                        Value = row["ConfigurationFile_Id"].ToString(),
                        Selected = row["ConfigurationFile_Id"].Equals(this.ConfigurationFileId)
                    });
                }

                foreach (DataRow row in StoredProcs.Environments_GetServers("Y").ExecuteDataTable().Rows)
                {
                    ctlFilter_Server.Items.Add(new ListSnippetItem(row["Server_Name"].ToString(), row["Server_Id"].ToString()));
                }
            }

            // display history
            foreach (DataRow row in StoredProcs.ConfigurationFiles_GetConfigurationFileDeployments(
                this.ApplicationId,
                Util.NullIf(int.Parse(this.ctlFilter_File.SelectedItem.Value), 0),
                null,
                Util.NullIf(int.Parse(this.ctlFilter_Server.SelectedItem.Value), 0),
                Util.NullIf(int.Parse(this.ctlFilter_Count.SelectedItem.Value), 0)
            ).ExecuteDataTable().Rows)
            {
                // The same inactive-file rule applies to history rows, so the table matches the
                // file filter list.
                if (row["ConfigurationFile_Active_Indicator"].Equals(Domains.YN.No) && !row["ConfigurationFile_Id"].Equals(this.ConfigurationFileId))
                    continue;

                // Each deployment becomes one row with four cells: a link to the file, a popup for
                // the instance and version, the server and target path, and the deployment time
                // and user. The popup is enabled only when the user may view files in that row's
                // environment. The time cell holds both a secured link and a plain literal, and
                // the Execution_Id null check makes exactly one of them visible. The link's URL is
                // built only when an execution id exists, because casting DBNull to int would
                // throw.
                this.tblDeploymentHistory
                    .AddRow()
                        .AddCell(new HyperLink
                        {
                            Text = getConfigFileName(row["FilePath_Text"], row["Deployable_Name"]),
                            NavigateUrl = "ConfigurationFile.aspx?configurationFileId=" + row["ConfigurationFile_Id"],
                        })
                        .AddCell(new PopupHyperlink
                        {
                            Text = string.Format("{0} (v{1}, rel. {2})", row["Instance_Name"], row["Version_Number"], row["Release_Number"]),
                            NavigateUrl = ViewConfigurationFilePage.BuildUrl((int)row["ConfigurationFile_Id"], (string)row["Instance_Name"], (int)row["Version_Number"]),
                            Enabled = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFile_ViewFiles, (int)row["Environment_Id"])
                        }).AddCell(new HtmlEncodedLiteral(string.Format(" {0} ({1})", row["Server_Name"], row["DeployedTo_Path"])))
                        .AddCell(new SecuredLink
                        {
                            EnvironmentId = (int)row["Environment_Id"],
                            Tasks = new[] { SecuredTask.Executions_ViewExecutionProgress },
                            NavigateUrl = Convert.IsDBNull(row["Execution_Id"]) ? null : ExecutionDetailsPage.BuildUrl((int)row["Execution_Id"]),
                            Text = WUtil.FormatUtcDateTime((DateTime)row["DeployedOn_Date"]),
                            Visible = !Convert.IsDBNull(row["Execution_Id"])
                        }, new LiteralControl
                        {
                            Text = WUtil.FormatUtcDateTime((DateTime)row["DeployedOn_Date"]),
                            Visible = Convert.IsDBNull(row["Execution_Id"])
                        }, new HtmlEncodedLiteral(string.Format(" by {0}", row["DeployedBy_User_Name"])));
            }

            // A row count of one means only the header exists, so the empty message is added
            // spanning the four columns.
            if (this.tblDeploymentHistory.Rows.Count == 1)
                this.tblDeploymentHistory.AddRow().AddCell("There are no deployments that match the criteria.").ColSpanLastCell(4);
        }

        private string getConfigFileName(object deployPath, object deployableName)
        {
            if (deployPath == null)
                throw new ArgumentNullException("deployPath");
            // Callers must run after configFiles is loaded; in this page, Load assigns it before
            // either loop calls this method.
            if (this.configFiles == null)
                throw new InvalidOperationException("configFiles does not exist");

            // The path is quoted for DataTable.Select by doubling single quotes. Only when two or
            // more active or current files share the path is the deployable name added, e.g. two
            // web.config entries show as "web.config (Web)" and "web.config (Service)".
            if (configFiles.Select(string.Format("{0} = '{1}' AND ({2}='Y' OR {3}={4})", "FilePath_Text", deployPath.ToString().Replace("'", "''"), "Active_Indicator", "ConfigurationFile_Id", this.ConfigurationFileId)).Length < 2)
                return deployPath.ToString();

            // For example, a path of "web.config" with a deployable name of "Web" returns
            // "web.config (Web)".
            return string.Format("{0} ({1})", deployPath, deployableName);
        }
    }
}
