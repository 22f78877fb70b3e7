/*
 * Pop-up page that creates a configuration file for the current application and, in the same save,
 * its per-environment instances plus an optional template instance. On the first request the load
 * handler fills the deployable list and an environment checkbox list, and disables saving when the
 * license tier has no room left. On save it rejects a name already used in the chosen deployable
 * or one containing invalid path characters. It then creates the file row, then the template
 * instance, then one instance per checked environment, and closes the window pointing at the new
 * file's page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Storages;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Handling;
using Privobex.BuildMaster.Web.Controls.Plugins;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("configuration-files")]
    public class CreateNewConfigurationFile : HereticalPopUpPageBase
    {
        /// <summary>
        /// Used both as the instance name of the template created on save and as the template that
        /// each environment instance links to when the template box is checked; an environment
        /// whose display name equals it, ignoring case, gets no separate instance.
        /// </summary>
        private const string TemplateEnvironmentName = "Template";

        protected PlaceHolder phCreateConfigurationFile;
        protected InfoBox ctlFileNameError;
        protected InfoBox ctlEnvironmentWarning;
        protected InfoBox ctlLicensingConfigFiles;
        protected FormFieldGroup ctlDeployable;
        protected DropDownList ddlDeployable;
        protected StyledRequiredFieldValidator vreq_ddlDeployable;
        protected FormFieldGroup ctlFileName;
        protected Privobex.Web.Controls.ValidatingTextBox txtFileName;
        protected FormFieldGroup ctlEnvironments;
        protected CheckBoxList chklEnvironments;
        protected FormFieldGroup ctlTemplate;
        protected UpgradeOverviewSlim ctlLicensingTemplates;
        protected CheckBox chkTemplate;
        protected Button btnSaveChanges;

        public CreateNewConfigurationFile()
        {
            this.Init += this.CreateNewConfigurationFile_Init;
            this.Load += new System.EventHandler(this.CreateNewConfigurationFile_Load);
            this.Title = string.Format("Create New {0} Configuration File", ApplicationContext.ApplicationName);
        }

        private void CreateNewConfigurationFile_Init(object sender, EventArgs e)
        {
            // this is either going to be accurate, or it really doesn't matter much because the licensing verifications will catch the problem
            ctlLicensingTemplates.PlusFeatureCode = UpgradeCodes.ConfigFileTemplates;
        }

        private void CreateNewConfigurationFile_Load(object sender, System.EventArgs e)
        {
            // Lists keep their items across postbacks, so they are filled only on the first
            // request; filling them again would add duplicate items.
            if (this.IsPostBack)
                return; // < < < < < < < < < < <

            // populate the deployables and velocity versions
            foreach (DataRow drApplication in ApplicationContext.DeployablesTable.Rows)
                ddlDeployable.Items.Add(new ListItem()
                    {
                        Text = drApplication["Deployable_Name"].ToString(),
                        Value = drApplication["Deployable_Id"].ToString()
                    });
            // With exactly one deployable the picker is hidden, and save then takes that row's id
            // directly instead of the dropdown value.
            if (ApplicationContext.DeployablesTable.Rows.Count == 1)
                this.ctlDeployable.Visible = false;

            // populate the environments
            int? firstEnvironmentId = null;
            foreach (DataRow dr in StoredProcs
                .Environments_GetEnvironments(ApplicationContext.ApplicationId)
                .ExecuteDataTable()
                .Rows)
            {
                // The third ListItem argument is the enabled flag, so environments the user may
                // not edit configuration for are shown but cannot be checked.
                this.chklEnvironments.Items.Add(
                    new ListItem(
                        (string)dr["Environment_Name"],
                        dr["Environment_Id"].ToString(),
                        WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationEdit, (int)dr["Environment_Id"])
                    )
                );
                // Overwritten on every row, so afterwards it holds the last environment's id;
                // below, only HasValue is read, meaning at least one environment exists.
                firstEnvironmentId = (int)dr["Environment_Id"];
            }
            // With no environments, the environment and template groups are hidden, the file name
            // group closes the form, and a warning is shown; the file itself can still be created.
            if (!firstEnvironmentId.HasValue)
            {
                this.ctlFileName.EndGroup = true;
                this.ctlEnvironments.Visible = false;
                this.ctlTemplate.Visible = false;
                this.ctlEnvironmentWarning.Visible = true;
            }

            // figure out if we've reached the limit of this licensing tier
            bool reachedLicenseLimit = false;
            // Only an explicit true for unlimited skips the check; null and false both go on to
            // count files.
            if (LicensingInformation.Instance.ConfigFilesUnlimited.GetValueOrDefault(false) == false)
            {
                // it wasn't explicitly license to be true, so we'll evaluate all the deployables
                reachedLicenseLimit = true; // default to true; it'll be false if we reach the end without finding an existing file
                // The limit counts as reached only if every deployable already returns at least
                // one file from this query. Example: deployable A with two files and B with none
                // give a zero count for B, so the loop stops with the limit not reached and saving
                // stays enabled.
                foreach (DataRow drDeployable in ApplicationContext.DeployablesTable.Rows)
                {
                    if (StoredProcs
                        .ConfigurationFiles_GetConfigurationFiles(ApplicationContext.ApplicationId, (int)drDeployable["Deployable_Id"], YN.No)
                        .ExecuteDataTable()
                        .Rows
                        .Count == 0)
                    {
                        reachedLicenseLimit = false;
                        break;
                    }
                }

                if (reachedLicenseLimit)
                {
                    // Saving is blocked by disabling the button, and the licensing notice is shown
                    // instead.
                    this.ctlLicensingConfigFiles.Visible = true;
                    this.btnSaveChanges.Enabled = false;
                }
            }

            ctlLicensingTemplates.ControlsToHide.Add(chkTemplate);
        }

        protected void btnSaveChanges_Click(object sender, EventArgs e)
        {
            this.Page.Validate();
            if (!this.IsValid)
                return;

            // see if the file name exists already for this app & deployable
            foreach (DataRow dr in StoredProcs
                .ConfigurationFiles_GetConfigurationFiles(ApplicationContext.ApplicationId, int.Parse(this.ddlDeployable.SelectedValue), YN.Yes)
                .ExecuteDataTable()
                .Rows)
            {
                // Compares the whole stored path text, ignoring case, so "Web.config" collides
                // with "web.config". The message links to the existing file and words the link by
                // its active flag.
                if (string.Equals(dr["FilePath_Text"].ToString(), this.txtFileName.Text, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.ctlFileNameError.Visible = true;
                    CUtil.Add(
                        this.ctlFileNameError,
                        "A configuration file with this name already exists in this deployable. This file may be accessed by "
                        +
                        ("Y".Equals(dr["Active_Indicator"])
                            ? string.Format("going to the <a target=\"_top\" href=\"ConfigurationFile.aspx?configurationFileId={0}\">configuration file</a>.", dr["ConfigurationFile_Id"])
                            : string.Format("activating the <a target=\"_top\" href=\"ConfigurationFile.aspx?configurationFileId={0}\">configuration file.</a>", dr["ConfigurationFile_Id"]))
                        +
                        " If this file is intended to be deployed to a subdirectory, you may include a relative path in the file name (for example: Settings\\web.config)."
                    );
                    // Leaving here means nothing is written for this request.
                    return; // < < < < < < <
                }
            }

            // validate for bad characters in file path
            string badChar =
                (from c in this.txtFileName.Text.Intersect(Path.GetInvalidPathChars())
                 select c.ToString()).FirstOrDefault();
            // Intersect yields distinct characters in the order they first occur in the name, so
            // only the first offending character is reported.
            if (badChar != null)
            {
                this.ctlFileNameError.Visible = true;
                this.ctlFileNameError.Controls.AddHtmlEncoded("p", "The configuration file name must not contain an invalid path character: " + badChar);
                return; // < < < < < < <
            }

            // figure out which environment will be the content source, and whether there's duplicates
            int? contentSourceEnvironment = null;
            int? firstEnvironmentIdXoX = null; // this is necessary in case there's a situation where no template is somehow selected
            // Environments are scanned only when the template box is checked.
            // contentSourceEnvironment ends as the id of the last checked item and
            // firstEnvironmentIdXoX as the id of the last item listed. With items 3, 5, 8 and only
            // 5 checked, the source is 5; with none checked it falls back to 8.
            if (this.chkTemplate.Checked)
            {
                foreach (ListItem li in this.chklEnvironments.Items)
                {
                    if (li.Selected)
                        contentSourceEnvironment = int.Parse(li.Value);

                    firstEnvironmentIdXoX = int.Parse(li.Value);
                }
            }

            // if we've gotten this far, create it!
            var result =
                StoredProcs.ConfigurationFiles_CreateConfigurationFile(
                    null,
                    ((ApplicationContext.DeployablesTable.Rows.Count == 1) ? (int)ApplicationContext.DeployablesTable.Rows[0]["Deployable_Id"] : int.Parse(this.ddlDeployable.SelectedValue)),
                    this.txtFileName.Text
                );
            // The new file id is read from result.ConfigurationFile_Id after this call, and every
            // instance created below uses it, so this must run first.
            result.ExecuteNonQuery();

            // The template instance needs at least one environment item to draw content from.
            // Inside this block the box is known to be checked, so the last two arguments depend
            // only on the ConfigFileTemplates license. When it is true, the instance is marked as
            // a template with no template name. Otherwise it gets YN.No and
            // TemplateEnvironmentName.
            if (chkTemplate.Checked && firstEnvironmentIdXoX.HasValue)
            {
                StoredProcs.ConfigurationFiles_CreateConfigurationFileInstance(
                    result.ConfigurationFile_Id,
                    TemplateEnvironmentName,
                    contentSourceEnvironment ?? firstEnvironmentIdXoX,
                    chkTemplate.Checked
                        && LicensingInformation.Instance.ConfigFileTemplates == true ?
                            YN.Yes
                            : YN.No,
                    chkTemplate.Checked
                        && LicensingInformation.Instance.ConfigFileTemplates == true ?
                            (string)null
                            : TemplateEnvironmentName
                ).ExecuteNonQuery();
            }

            // Creates one instance per checked environment, named after the environment text. When
            // a template is used, each instance points at it, and an environment named like the
            // template is skipped because the template instance already took that name.
            foreach (ListItem li in this.chklEnvironments.Items)
            {
                if (li.Selected
                    && (!this.chkTemplate.Checked
                        || !string.Equals(li.Text, TemplateEnvironmentName, StringComparison.InvariantCultureIgnoreCase)
                    )
                   )
                    StoredProcs.ConfigurationFiles_CreateConfigurationFileInstance(
                        result.ConfigurationFile_Id,
                        li.Text,
                        int.Parse(li.Value),
                        YN.No,
                        this.chkTemplate.Checked ? TemplateEnvironmentName : null
                    ).ExecuteNonQuery();
            }

            // Closes the pop-up and sends the opener to the new file's page, built from the id
            // returned by the create call.
            this.CloseWindow("ConfigurationFile.aspx?configurationFileId=" + result.ConfigurationFile_Id.ToString());
        }

        /// <summary>
        /// Declares configuration editing as the task this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ConfigurationEdit }; }
        }
    }
}
