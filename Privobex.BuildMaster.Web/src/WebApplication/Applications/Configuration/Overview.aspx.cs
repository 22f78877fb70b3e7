/*
 * Builds the configuration-files list page for the current application. On load, the page stops
 * early with a message if the application has no deployables or no releases. Otherwise it fetches
 * the application's configuration files, filtered by the active-state selector, into configFiles.
 * It sorts those rows by display name and renders them as table rows with status, latest change,
 * latest deployment and edit/deploy actions. getConfigFileName reads configFiles and the selector,
 * so it works only after that table is loaded. Finally, the licensing control's warning is
 * switched on or off based on the license and on whether every deployable has an active file.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;

using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("configuration-files")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    public class Overview : HereticalPageBase
    {
        /// <summary>
        /// Filled in Overview_Load and read by getConfigFileName and the license check; it stays
        /// null when the page returns early for lack of deployables.
        /// </summary>
        private DataTable configFiles;
        protected InfoBox ctlNoDeployables;
        protected UpgradeOverview ctlLicensing;
        protected PlaceHolder phConfigurationFile;
        protected FilterString ctlFilter;
        protected ListSnippet ctlFilter_Active;
        protected InfoBox ctlNoRelease;
        protected BuildMasterStyledTable tblConfigFiles;
        protected HyperLinkButton btnCreateNewConfigurationFile;

        /// <summary>
        /// Hooks Overview_Load so the table is rebuilt on every page load, and sets the title from
        /// the application name.
        /// </summary>
        public Overview()
        {
            this.Load += new EventHandler(this.Overview_Load);
            this.Title = ApplicationContext.ApplicationName + " Configuration Files";
        }
        /// <summary>
        /// Returns the display name for a file path. If fewer than two matching rows in configFiles
        /// share the path, it returns the bare path; otherwise it appends the deployable name. For
        /// example, two rows for web.config under deployables A and B become "web.config (A)" and
        /// "web.config (B)". A row counts when it is active, or in any state when the selector's
        /// value is 'Y'. Throws if the path is null or configFiles is not loaded yet.
        /// </summary>
        private string getConfigFileName(object deployPath, object deployableName)
        {
            if (deployPath == null)
                throw new ArgumentNullException("deployPath");

            if (configFiles == null)
                throw new InvalidOperationException("configFiles does not exist");

            // Single quotes in the path are doubled so the DataTable.Select filter expression
            // keeps a valid string literal.
            if (configFiles.Select(string.Format("{0} = '{1}' AND ({2}='Y' OR 'Y'='{4}')", DB.ConfigurationFiles.FilePath_Text, deployPath.ToString().Replace("'", "''"), DB.ConfigurationFiles.Active_Indicator, DB.ConfigurationFiles.ConfigurationFile_Id, this.ctlFilter_Active.SelectedItem.Value)).Length < 2)
                return deployPath.ToString();
            else
                return string.Format("{0} ({1})", deployPath, deployableName);
        }
        private void Overview_Load(object sender, EventArgs e)
        {
            this.ctlLicensing.PlusFeatureCode = Data.Domains.UpgradeCodes.ConfigFilesUnlimited;
            this.ctlLicensing.ControlsToDisable.Add(this.btnCreateNewConfigurationFile);

            // can't create config files if there are no deployables
            if (ApplicationContext.DeployablesTable.Rows.Count == 0)
            {
                this.ctlNoDeployables.Visible = true;
                this.phConfigurationFile.Visible = false;
                return;
            }

            // The selector's value is passed through, so the rows, the name disambiguation and the
            // license check all reflect the current filter.
            this.configFiles = StoredProcs
                .ConfigurationFiles_GetConfigurationFiles(this.ApplicationId, null, this.ctlFilter_Active.SelectedItem.Value)
                .ExecuteDataTable();

            // can't create config file if there are no releases
            if (StoredProcs.Releases_GetReleases(this.ApplicationId, null, null).ExecuteDataTable().Rows.Count == 0)
            {
                this.ctlNoRelease.Visible = true;
                this.tblConfigFiles.Visible = false;
                this.ctlFilter.Visible = false;
                this.btnCreateNewConfigurationFile.Visible = false;
                return;
            }

            // sort the rows by name
            var sorted = new DataRow[this.configFiles.Rows.Count];
            // Rows are copied into an array so Array.Sort can order them by the same display names
            // used in the links, ignoring case; identical paths with deployable suffixes end up
            // next to each other.
            this.configFiles.Rows.CopyTo(sorted, 0);
            Array.Sort(
                sorted,
                (a, b) => string.Compare(
                    this.getConfigFileName(a[DB.ConfigurationFiles.FilePath_Text], a[DB.Deployables.Deployable_Name]), 
                    this.getConfigFileName(b[DB.ConfigurationFiles.FilePath_Text], b[DB.Deployables.Deployable_Name]), 
                    StringComparison.InvariantCultureIgnoreCase )
            );
                
            foreach (var row in sorted )
            {  
                // Each row gets four cells. The first is a status icon and link, where the icon
                // shows success only for active files and is visible only when the selector's
                // value is 'Y'. The second is the latest change, falling back to the file's
                // modified date and user when there is no latest version. The third is the latest
                // deployment, or "N/A" when its id is DBNull, with exactly one of the two literals
                // visible. The fourth holds edit and deploy actions, each hidden without the
                // matching permission.
                this.tblConfigFiles
                    .AddRow()
                    .AddCell(
                        new StatusImg()
                        {
                            Status = row[DB.ConfigurationFiles.Active_Indicator].Equals(Data.Domains.YN.Yes) ? StatusType.Success : StatusType.NotApplicable,
                            Visible = ctlFilter_Active.SelectedItem.Value.Equals(Data.Domains.YN.Yes)
                        },
                        new LiteralControl() { Text=" " },
                        new ImageTextHyperLink()
                        {
                            NavigateUrl = string.Format( "ConfigurationFile.aspx?configurationFileId={0}", row[DB.ConfigurationFiles.ConfigurationFile_Id]),
                            
                            Text = getConfigFileName(row[DB.ConfigurationFiles.FilePath_Text], row[DB.Deployables.Deployable_Name])
                        }
                        )
                    .AddCell(
                        new LiteralControl() { Text = string.Format("{0:d} by {1}<br /><em>{2}</em>", WUtil.FormatUtcDateTime((DateTime)Util.Coalesce(row[DB.ConfigurationFiles.LatestVersionCreatedOn_Date], row[DB.ConfigurationFiles.ModifiedOn_Date]), DateTimeFormat.ShortDate), WUtil.HtmlEncode(Util.Coalesce(row[DB.ConfigurationFiles.LatestVersionCreatedBy_User_Name], row[DB.ConfigurationFiles.ModifiedBy_User_Name])), WUtil.HtmlEncode(row[DB.ConfigurationFiles.LatestVersion_VersionNotes_Text])) }
                    )
                    .AddCell(
                        new LiteralControl() { Text = "<em>N/A</em>", Visible = Convert.IsDBNull(row[DB.ConfigurationFiles.LatestDeployment_ConfigurationFileDeployment_Id]) },
                        new LiteralControl() { Text = string.Format("{0:d} to {1}<br /><em>by {2}</em>", row[DB.ConfigurationFiles.LatestDeployment_DeployedOn_Date], WUtil.HtmlEncode(row[DB.ConfigurationFiles.LatestDeployment_Server_Name]), WUtil.HtmlEncode(row[DB.ConfigurationFiles.LatestDeployment_DeployedBy_User_Name])), Visible = !Convert.IsDBNull(row[DB.ConfigurationFiles.LatestDeployment_ConfigurationFileDeployment_Id]) }
                    )
                    .AddCell(
                        new ActionButtonContainer(
                            new PopupHyperlink()
                            {
                                NavigateUrl = string.Format("EditConfigurationFile.aspx?configurationFileId={0}", row[DB.ConfigurationFiles.ConfigurationFile_Id]),
                                ImageUrl = "~/Resources/Images/Icons/smallediticon.svg",
                                AlternateText = "Edit",
                                Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFiles_Edit),
                                ScrollBars=false
                                
                            },
                            new SecuredLink()
                            {
                                NavigateUrl = "Deploy.aspx?configurationFileId=" + row[DB.ConfigurationFiles.ConfigurationFile_Id],
                                ImageUrl = "~/Resources/Images/Icons/run.svg",
                                AlternateText = "Deploy",
                                Tasks = new[] { SecuredTask.ConfigurationFiles_Deploy },
                                HideIfUnauthorized = true
                            }
                        )
                    );
            }
            // The placeholder row spans the four columns built above.
            if (this.configFiles.Rows.Count == 0)
                this.tblConfigFiles.AddRow().AddCell("There are no configuration files.").ColSpanLastCell(4);

            // Only reached when releases exist, so the create button is shown only with releases
            // and the create permission.
            this.btnCreateNewConfigurationFile.Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFiles_Create);

            // Without unlimited config files, the warning shows only when every deployable already
            // has an active file in configFiles.
            if (LicensingInformation.Instance.ConfigFilesUnlimited != true)
            {
                // check to see if every deployable has at least one ConfigurationFile
                //   (since we don't know if they have access to all of them, but we do
                //   know that for sure ConfigFiles must be enabled for them to bother looking)
                bool showLicenseMessage = true;
                foreach (DataRow row in ApplicationContext.DeployablesTable.Rows)
                {
                    // Matches on deployable id and an active 'Y' only. With deployables 1 and 2
                    // where only 1 has an active file, the loop stops at 2 and the warning stays
                    // off.
                    if (configFiles.Select(string.Format("{0} = '{1}' AND {2} = 'Y'",
                        DB.Deployables.Deployable_Id, row[DB.Deployables.Deployable_Id], DB.ConfigurationFiles.Active_Indicator)).Length == 0)
                    {
                        showLicenseMessage = false;
                        break;
                    }
                }
                this.ctlLicensing.OverriddenShowLicenseWarning = showLicenseMessage;
            }
            else
            {
                // With unlimited config files, the warning is always suppressed.
                this.ctlLicensing.OverriddenShowLicenseWarning = false;
            }
        }
        
        /// <summary>
        /// Overrides the base page's list of secured tasks for this page: managing and creating
        /// configuration files.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.ConfigurationFiles_Manage, SecuredTask.ConfigurationFiles_Create }; }
        }
    }
}
