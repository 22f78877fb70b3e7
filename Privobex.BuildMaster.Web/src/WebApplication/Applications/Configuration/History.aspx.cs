/*
 * Lists version history for an application's configuration files, filtered by a file picker and a
 * row-count picker. On the first request, Load fills the file picker from the application's files
 * and preselects the current one. On every request, it queries versions using the current
 * selections and adds one table row per version. Inactive files are left out of both lists unless
 * they are the file the page was opened for. getConfigFileName appends the deployable name when
 * two listed files share a path. It relies on the configFiles table that Load fills first.
 */
using System;
using Privobex.BuildMaster.Web.Controls;

using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using UI = System.Web.UI;
using WC = System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    ///<summary>
    /// Renders the change history of the application's configuration files.
    ///</summary>
    [Tag("configuration-files")]
    public class History : HereticalConfigFilePageBase
    {
        /// <summary>
        /// Filled at the start of Load and read by getConfigFileName, which throws if it is still
        /// null.
        /// </summary>
        private System.Data.DataTable configFiles;

        protected FilterString ctlFilter;
        protected ListSnippet ctlFilter_Count;
        protected ListSnippet ctlFilter_File;
        protected BuildMasterStyledTable tblConfigurationFiles;

        /// <summary>
        /// Counts the files with the same path that are active or are the current file. Two or more
        /// matches give "path (deployable)". For example, web.config used by deployables A and B
        /// shows as "web.config (A)" and "web.config (B)"; a unique path is returned alone.
        /// </summary>
        private string getConfigFileName(object deployPath, object deployableName)
        {
            if (deployPath == null) throw new ArgumentNullException("deployPath");
            if (this.configFiles == null) throw new InvalidOperationException("configFiles does not exist");

            // Single quotes are doubled for the DataTable.Select expression syntax, so a path such
            // as it's.config becomes 'it''s.config'.
            var matchingRows = this.configFiles.Select(
                string.Format(
                    "{0} = '{1}' AND ({2}='Y' OR {3}={4})",
                    "FilePath_Text",
                    deployPath.ToString().Replace("'", "''"),
                    "Active_Indicator",
                    "ConfigurationFile_Id",
                    this.ConfigurationFileId
                )
            );

            return (matchingRows.Length >= 2) ? string.Format("{0} ({1})", deployPath, deployableName) : deployPath.ToString();
        }

        public History()
        {
            this.Load += new EventHandler(this.ConfigurationFileHistory_Load);
            // The title is set in the constructor, unlike ConfigurationFile, which sets its title
            // during Load.
            this.Title = ApplicationContext.ApplicationName + " Configuration Files - Change History";
        }
        private void ConfigurationFileHistory_Load(object sender, EventArgs e)
        {
            // Loaded on every request, including postbacks, because both the list-building loop
            // and getConfigFileName depend on it.
            this.configFiles = Data.StoredProcs.ConfigurationFiles_GetConfigurationFiles(this.ApplicationId, null, global::Privobex.Data.YNIndicator.Yes).ExecuteDataTable();

            // List files
            if (!this.IsPostBack)
            {
                // The picker items are added only on the initial request; on postbacks the
                // existing selection is reused as the query filter.
                foreach (System.Data.DataRow configFile in this.configFiles.Rows)
                {
                    // Skips inactive files unless the file is the one the page was opened for,
                    // which keeps the same rule that getConfigFileName uses when counting matches.
                    if (configFile["Active_Indicator"].Equals(Data.Domains.YN.No) && !configFile["ConfigurationFile_Id"].Equals(this.ConfigurationFileId)) continue;

                    var li = new ListSnippetItem()
                    {
                        Text = this.getConfigFileName(configFile["FilePath_Text"], configFile["Deployable_Name"]),
                        Value = configFile["ConfigurationFile_Id"].ToString(),
                        Selected = configFile["ConfigurationFile_Id"].Equals(this.ConfigurationFileId)
                    };
                    this.ctlFilter_File.Items.Add(li);
                }
            }

            // List changes
            var changes = Data.StoredProcs.ConfigurationFiles_GetConfigurationFileVersions(
                Util.NullIf(int.Parse(this.ctlFilter_File.SelectedItem.Value), 0),
                this.ApplicationId,
                null,
                null,
                null,
                Util.NullIf(int.Parse(this.ctlFilter_Count.SelectedItem.Value), 0)
            ).ExecuteDataTable();

            // Version rows of inactive files are dropped by the same rule, so the table and the
            // picker agree on which files appear.
            foreach (System.Data.DataRow change in changes.Rows)
            {
                if (change["ConfigurationFile_Active_Indicator"].Equals(Data.Domains.YN.No) && !change["ConfigurationFile_Id"].Equals(this.ConfigurationFileId)) continue;

                this.tblConfigurationFiles.AddRow()
                    .AddCell(
                        new WC.HyperLink()
                        {
                            Text = this.getConfigFileName(change["FilePath_Text"], change["Deployable_Name"]),
                            NavigateUrl = "ConfigurationFile.aspx?configurationFileId=" + change["ConfigurationFile_Id"].ToString()
                        }
                    )
                    .AddCell(
                        new global::Privobex.Web.Controls.PopupHyperlink()
                        {
                            // The label shows the instance and version; for example, instance Prod
                            // at version 3 gives "Prod (v3)". The link target opens that exact
                            // version.
                            Text = string.Format(
                                "{0} (v{1})",
                                change["Instance_Name"],
                                change["Version_Number"]
                            ),
                            NavigateUrl = Pages.ConfigFiles.ViewConfigurationFilePage.BuildUrl(
                                (int)change["ConfigurationFile_Id"],
                                (string)change["Instance_Name"],
                                (int)change["Version_Number"]
                            ),
                            Enabled = WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.ViewConfigurationFile, (int)change["Environment_Id"])
                        }
                    )
                    .AddCell(
                        new UI.LiteralControl(string.Format(
                            "by {0} on {1}<br /><em>{2}</em>",
                            WUtil.HtmlEncode(change["CreatedBy_User_Name"]),
                            WUtil.FormatUtcDateTime((DateTime)change["CreatedOn_Date"]),
                            WUtil.HtmlEncode(change["VersionNotes_Text"])
                        ))
                    );
            }

            // A count of one is taken to mean the loop added no change rows. The message then
            // spans four columns.
            if (this.tblConfigurationFiles.Rows.Count == 1)
            {
                this.tblConfigurationFiles.AddRow()
                    .AddCell(
                        "There are no changes that match the criteria."
                    )
                    .ColSpanLastCell(4);
            }
        }

        /// <summary>
        /// Viewing history requires the same task as the single-file overview page.
        /// </summary>
        protected override SecuredTask[] TasksPerformed { get { return new SecuredTask[] { SecuredTasks.ViewConfigurationFile }; } }

    }
}
