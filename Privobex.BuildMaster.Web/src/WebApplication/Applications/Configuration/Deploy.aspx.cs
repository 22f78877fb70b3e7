/*
 * Lets a user pick a release, server, configuration file instance and version, previews the
 * rendered file, and writes it to that server or to each member of its group. Init fills the
 * release list and builds the preview table on every request. Load reloads the file record and, on
 * the first request only, fills the server list and the instances the user may deploy. The change
 * handlers call UpdateVersions and UpdatePreview in turn, and the deploy button writes the file
 * through an agent and records each deployment.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.Agents;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("deployments")]
    [Tag("configuration-files")]
    public class Deploy : HereticalConfigFilePageBase
    {
        protected DataRow configurationFile;
        protected PlaceHolder phFileDeployed;
        protected InfoBox ctlFileDeployed;
        protected HyperLinkButton hlDone;
        protected PlaceHolder phForm;
        protected FormFieldGroup ctlRelease;
        protected DropDownList ddlReleaseNumber;
        protected CheckBox chkForceCurrentTemplate;
        protected FormFieldGroup ctlServerFormFieldGroup;
        protected DropDownList ddlServers;
        protected FormFieldGroup ctlDeployToLocationFieldGroup;
        protected FileBrowserTextBox ctlFileLocation;
        protected HtmlGenericControl divLastDeployed;
        protected ValidatingTextBox txtFileName;
        protected FormFieldGroup ctlInstanceNameFieldGroup;
        protected DropDownList ddlInstance;
        protected StyledRequiredFieldValidator rfv_ddlInstance;
        protected FormFieldGroup ctlVersionFormFieldGroup;
        protected DropDownList ddlVersion;
        protected StyledRequiredFieldValidator rfv_ddlVersion;
        protected Button btnDeploy;
        protected BuildMasterStyledTable tblPreview;
        /// <summary>
        /// Placed in the preview table's single cell during Init. Only UpdatePreview replaces its
        /// text, so this prompt stays until all four selections are made.
        /// </summary>
        private readonly LiteralControl litFileText = new LiteralControl("Please select a configuration file instance to display...");

        public Deploy()
        {
            // Init runs before posted values are applied, so the release items it adds exist
            // before a posted selection is restored. Load can then read the restored selections.
            this.Init += this.Deploy_Init;
            this.Load += this.DeployConfigurationFile_Load;
        }

        protected void ddlReleaseNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The version list depends on both release and instance, so it is rebuilt before the
            // preview is redrawn.
            this.UpdateVersions();
            this.UpdatePreview();
        }

        protected void chkForceCurrentTemplate_CheckChanged(object sender, EventArgs e)
        {
            this.UpdatePreview();
        }

        protected void ddlVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdatePreview();
        }
        private void UpdatePreview()
        {
            string[] prereqs = new string[] { 
                ddlReleaseNumber.SelectedValue, 
                ddlServers.SelectedValue,
                ddlInstance.SelectedValue,
                ddlVersion.SelectedValue,
            };

            // If any selection is blank, the method returns and the literal keeps whatever text it
            // already had.
            if (prereqs.Any(s => string.IsNullOrEmpty(s)))
                return;

            // First throws when the query returns no rows.
            var file = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(ConfigurationFileId, ddlInstance.SelectedValue, Util.Int.ParseN(ddlVersion.SelectedValue), ddlReleaseNumber.SelectedValue).Execute().First();
            // The contents are rendered for this release, server id and template flag, which is
            // the same call DeployConfigFile makes per server.
            byte[] fileData = Util.ConfigurationFiles.GetConfigurationFileContents(file, ddlReleaseNumber.SelectedValue, int.Parse(ddlServers.SelectedValue), chkForceCurrentTemplate.Checked);
            // The bytes are decoded as UTF-8 and HTML-encoded before any markup is added, then
            // each CRLF or LF becomes a break. For example, "a<b\r\nc" yields "<pre>a&lt;b<br
            // />c</pre>".
            string fileString = "<pre>" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.HtmlEncode(Encoding.UTF8.GetString(fileData)), @"\r?\n", "<br />") + "</pre>";

            litFileText.Text = fileString;
        }
        private void Deploy_Init(object sender, EventArgs e)
        {
            DataRowCollection releaseRows = StoredProcs.Releases_GetReleases(ApplicationContext.ApplicationId, (string)null, Release_Count: (int?)null).ExecuteDataTable().Rows;
            // With zero or one release the field is hidden but still filled. A dropdown with no
            // explicit selection selects its first item, so the single release is used silently.
            if (releaseRows.Count <= 1)
            {
                this.ctlRelease.Visible = false;
            }

            foreach (DataRow row in releaseRows)
            {
                ddlReleaseNumber.Items.Add(new ListItem((string)row["Release_Name"], (string)row["Release_Number"]));
            }

            // Builds a header row and one body row whose cell holds the shared literal.
            this.tblPreview.AddHeaderRow().AddHeaderCell("Deployed File Preview").AddRow().AddCell(this.litFileText);
        }
        private void DeployConfigurationFile_Load(object sender, EventArgs e)
        {
            // Reloaded on every request because the page title and the deploy result messages read
            // it.
            this.configurationFile = StoredProcs.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, null).ExecuteDataRow();
            // On a postback the posted server selection is already applied here, so the file
            // browser points at the chosen server before any event handler runs.
            if (!string.IsNullOrEmpty(this.ddlServers.SelectedValue))
            {
                this.ctlFileLocation.ServerId = int.Parse(this.ddlServers.SelectedValue);
            }

            if (!this.Page.IsPostBack)
            {
                // The blank first entries mean no server or instance is selected at first, which
                // keeps UpdatePreview and UpdateVersions returning early. These lists are built
                // only on the first request.
                this.ddlServers.Items.Add(new ListItem(""));
                DataTable serverRows = StoredProcs.Environments_GetServers("N").ExecuteDataTable();
                foreach (DataRow row in serverRows.Rows)
                {
                    ddlServers.Items.Add(new ListItem(row["Server_Name"].ToString(), row["Server_Id"].ToString()));
                }

                this.ddlInstance.Items.Add(new ListItem(""));

                // Two tables are requested, but only the version table is used; each of its rows
                // supplies one instance.
                var versions = StoredProcs.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, (Privobex.Data.YNIndicator)Domains.YN.No).ExecuteDataSet(new string[] { "ConfigurationFiles_Extended", "ConfigurationFileVersions_Extended" }).Tables["ConfigurationFileVersions_Extended"];

                foreach (DataRow instance in versions.Rows)
                {
                    // An instance is listed only if the user may deploy configuration files for
                    // that row's application and environment. Its value is the same as its name.
                    if (WebUserContext.CanPerformTask(SecuredTask.ConfigurationFile_DeployFiles, null, (int)instance["Application_Id"], (int)instance["Environment_Id"]))
                        ddlInstance.Items.Add(new ListItem(instance["Instance_Name"].ToString()));
                }
            }

            this.Title = string.Format("{0} - Deploy Configuration File - {1}", ApplicationContext.ApplicationName, this.configurationFile["FilePath_Text"]);
        }
        protected void ddlServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing the blank entry skips the server-specific work but still calls
            // UpdatePreview, which then returns early.
            if (!string.IsNullOrEmpty(this.ddlServers.SelectedValue))
            {
                this.ctlFileLocation.ServerId = int.Parse(this.ddlServers.SelectedValue);

                // Returns null when this file has no recorded deployment for the chosen server.
                var lastDeployment = StoredProcs.ConfigurationFiles_GetConfigurationFileDeployments(this.ApplicationId, this.ConfigurationFileId, null, this.ctlFileLocation.ServerId, null).ExecuteDataRow();
                if (lastDeployment != null)
                {
                    // Cleared first so that repeated server changes replace the message instead of
                    // stacking it.
                    divLastDeployed.Controls.Clear();
                    CUtil.Add(
                        divLastDeployed,
                        "Last deployed to {0} on {1} to {2}.",
                        lastDeployment["Server_Name"],
                        WUtil.FormatUtcDateTime((DateTime)lastDeployment["DeployedOn_Date"]),
                        lastDeployment["DeployedTo_Path"]
                        );

                    // Adds a document-ready script: clicking the message fills the location box
                    // with the previous path, but only if the box is empty. The path is
                    // JSON-encoded before it goes into the script.
                    CUtil.Add(
                        divLastDeployed,
                        new RenderJQueryDocReadyDelegator(
                            w =>
                            {
                                w.Write("$('#{0}').click(function()", divLastDeployed.ClientID);
                                w.Write("{");
                                w.Write("if (!($('#{0}').val())) $('#{0}').val('{1}');",
                                    ctlFileLocation.ClientID,
                                    Util.JavaScript.JsonEncode(lastDeployment["DeployedTo_Path"].ToString(), true)
                                    );
                                w.Write("});");
                            }
                        )
                    ); 
                }
            }

            UpdatePreview();
        }

        private void UpdateVersions()
        {
            // Cleared before the instance check, so a blank instance leaves no versions. That
            // blank version then stops UpdatePreview.
            this.ddlVersion.Items.Clear();

            if (string.IsNullOrEmpty(this.ddlInstance.SelectedValue))
            {
                return;
            }

            DataRowCollection rows = StoredProcs.ConfigurationFiles_GetConfigurationFileVersionsByRelease(this.ConfigurationFileId, ApplicationContext.ApplicationId, this.ddlReleaseNumber.SelectedValue, this.ddlInstance.SelectedValue).ExecuteDataTable().Rows;
            foreach (DataRow row in rows)
            {
                // Shows, for example, "#3 - rel. 2.1 (date)" and uses the bare version number as
                // the value that DeployConfigFile parses.
                this.ddlVersion.Items.Add(new ListItem(String.Format("#{0} - rel. {1} ({2})", row["Version_Number"], row["Release_Number"], WUtil.FormatUtcDateTime((DateTime)row["CreatedOn_Date"])), row["Version_Number"].ToString()));
            }
        }

        protected void ddlInstance_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateVersions();
            UpdatePreview();
        }

        protected void btnDeploy_Click(object sender, EventArgs e)
        {
            // This includes the required-field validators on instance and version.
            if (!this.Page.IsValid)
                return;

            // The panels are switched before the attempt, so both the success and the error text
            // appear in the same box.
            this.phFileDeployed.Visible = true;
            this.phForm.Visible = false;

            try
            {
                this.DeployConfigFile();
            }
            catch (Exception exc)
            {
                this.ctlFileDeployed.BoxType = InfoBox.InfoBoxTypes.Error;
                // Every inserted value is HTML-encoded; only the fixed break tags are markup.
                CUtil.Add(
                    this.ctlFileDeployed, 
                    string.Format("Deployment of {0} to {1} failed. The specific error returned was:<br /><br />{2}",
                        HttpUtility.HtmlEncode((string)configurationFile["FilePath_Text"]),
                        HttpUtility.HtmlEncode(this.ddlServers.SelectedItem.Text),
                        HttpUtility.HtmlEncode(exc.Message)
                    )
                );
                return;
            }

            CUtil.Add(
                this.ctlFileDeployed,
                string.Format("{0} was successfully deployed to {1}.",
                    HttpUtility.HtmlEncode((string)this.configurationFile["FilePath_Text"]),
                    HttpUtility.HtmlEncode(this.ddlServers.SelectedItem.Text)
                )
            );
        }

        private void DeployConfigFile()
        {
            // These reads run inside btnDeploy_Click's try block, so a parse failure is reported
            // in the error box like any deployment failure.
            int serverId = int.Parse(this.ddlServers.SelectedValue);
            string instanceName = this.ddlInstance.SelectedValue;
            int versionNumber = int.Parse(this.ddlVersion.SelectedValue);

            var cfgFile = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(ConfigurationFileId, instanceName, versionNumber, ddlReleaseNumber.SelectedValue).Execute().First();
            // A blank file name box falls back to the version's stored file path.
            string fileName = Util.CoalesceStr(this.txtFileName.Text, cfgFile.FilePath_Text);
            string deployPath = this.ctlFileLocation.Text;

            // For each target, the agent is opened and disposed, the contents are rendered for
            // that server id, and the file is written. The deployment row is recorded only after
            // the write returns.
            Action<int> deployFile = deployToServerId =>
            {
                using (var agent = Util.Agents.CreateAgentFromId(deployToServerId))
                {
                    var fileOps = agent.GetService<IFileOperationsExecuter>();
                    fileOps.WriteFileBytes(fileOps.CombinePath(deployPath, fileName), Util.ConfigurationFiles.GetConfigurationFileContents(cfgFile, ddlReleaseNumber.SelectedValue, deployToServerId, chkForceCurrentTemplate.Checked));
                    StoredProcs.ConfigurationFiles_DeployConfigurationFile(null, ConfigurationFileId, instanceName, versionNumber, deployToServerId, deployPath, null).ExecuteNonQuery();
                }
            };

            // The chosen server is looked up as a group. A group with three members gets three
            // writes and three records, and an exception stops the loop at the failing server.
            // With no member rows, the chosen server itself is the only target.
            DataTable servers = StoredProcs.Environments_GetServersInGroup(serverId, "N").ExecuteDataTable();
            if (servers != null && servers.Rows.Count > 0)
            {
                foreach (DataRow server in servers.Rows)
                    deployFile((int)server["Server_Id"]);
            }
            else
            {
                deployFile(serverId);
            }
        }

        /// <summary>
        /// Declares the secured task this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.ConfigurationFile_DeployFiles };
            }
        }
    }
}
