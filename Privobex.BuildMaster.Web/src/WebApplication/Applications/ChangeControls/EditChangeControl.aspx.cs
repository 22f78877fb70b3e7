/*
 * Creates or edits a change control through a form whose fields are built in code during Init,
 * filled from the stored record during Load, and saved by btnSave_Click. A null changeControlId
 * means create mode. A present id switches the title, button text and breadcrumb to edit mode and
 * locks the release dropdown. Init loads the application's releases and environments into the
 * dropdown and checkbox list, and stops before building the form when there are no releases. On
 * save, the principal is looked up in the user directory to choose between user and group, the
 * record is written, and the browser is redirected to its detail page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Providers.UserDirectory;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using Privobex.Data;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeControls
{
    [Tag("change-controls")]
    public class EditChangeControl : HereticalPageBase
    {
        /// <summary>
        /// Resolved on first read; in edit mode the application comes from the stored record rather
        /// than from the current context.
        /// </summary>
        private readonly Lazy<int> getApplicationId;
        private ValidatingTextBox txtChangeControlName;
        private ValidatingTextBox txtGroupName;
        private ValidatingTextBox txtDescription;
        private DirectoryBrowser txtPrincipal;
        private CheckBox chkActive;
        private DropDownList ddlReleaseNumber;
        private CheckBoxList cblEnvironments;
        private StyledRequiredFieldValidator rfvReleaseNumber;
        protected Breadcrumb ctlBreadcrumb;
        protected InfoBox ctlNoRelease;
        protected PlaceHolder ctlEditChangeControl;
        protected Button btnSave;

        public int? ChangeControlId
        {
            // ParseN yields a nullable int; a null result selects create mode throughout the page.
            get { return this.Request.QueryString["changeControlId"].ParseN(); }
        }
        public override int ApplicationId
        {
            get { return this.getApplicationId.Value; }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { BuildMasterTasks.AddEditDeleteChangeControls };
            }
        }

        public EditChangeControl()
        {
            getApplicationId = new Lazy<int>(
                () =>
                {
                    // A null id compares as false under lifted comparison, so with no id, or an id
                    // of 0 or less, the current application context is used; e.g.
                    // changeControlId=15 loads record 15 and takes its Application_Id.
                    if (ChangeControlId > 0)
                        return DB.ChangeControls_GetChangeControl(this.ChangeControlId).ChangeControls_Extended[0].Application_Id;
                    else
                        return ApplicationContext.ApplicationId;
                }
            );

            this.Init += new EventHandler(EditChangeControl_Init);
            this.Load += new EventHandler(EditChangeControl_Load);

            // Create-mode title; Init overwrites it when an id is present.
            this.Title = string.Format("Add New {0} Change Control", ApplicationContext.ApplicationName);
        }

        private void EditChangeControl_Load(object sender, EventArgs e)
        {
            // Runs only on the first request in edit mode, so values the user posts back are not
            // overwritten by the stored record.
            if (this.ChangeControlId == null || this.Page.IsPostBack)
                return;

            // The fields filled here were created in Init, which runs before Load.
            var ds = DB.ChangeControls_GetChangeControl(this.ChangeControlId);
            {
                var row = ds.ChangeControls_Extended[0];
                var environmentsIds = new List<string>(from d in ds.ChangeControlEnvironments_Extended
                                                        select d.Environment_Id.ToString());

                this.txtChangeControlName.Text = row.ChangeControl_Name;
                this.txtGroupName.Text = row.Group_Name;
                this.txtDescription.Text = row.Description_Text;
                this.txtPrincipal.Text = row.Principal_Name;
                this.chkActive.Checked = row.Active_Indicator;
                // The stored release number has to match one of the release items loaded in Init
                // for this selection to apply.
                this.ddlReleaseNumber.SelectedValue = row.Release_Number;

                // Replaces Init's select-all default: an environment stays checked only if its id
                // string is linked to the record, e.g. linked ids 2 and 5 leave only those two
                // items checked.
                foreach (ListItem item in this.cblEnvironments.Items)
                    item.Selected = environmentsIds.Contains(item.Value);
            }
        }
        
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Stops when validation fails, such as an empty name, description, principal or
            // release.
            if (!Page.IsValid)
                return;

            UserInfo user = Util.Providers.CreateProviderFromId<UserDirectoryProviderBase>(CoreExConfig.DirectoryProvider)
                .GetUser(this.txtPrincipal.Text);

            // A principal the directory does not return as a user with a name is stored as a
            // group, code "G"; a found user gets "U", the codes the detail page reads.
            string principalType = (user == null || string.IsNullOrEmpty(user.UserName)) ? "G" : "U";

            // A null ChangeControlId creates a new record; the id returned in either case builds
            // the redirect to the detail page.
            var changeControlId = DB.ChangeControls_CreateOrUpdateChangeControl(
                ChangeControlId,
                this.txtChangeControlName.Text,
                ApplicationId,
                this.ddlReleaseNumber.SelectedValue, //@ReleaseNumber, 
                this.txtGroupName.Text,
                this.txtDescription.Text,
                this.txtPrincipal.Text, //@Principal_Name
                principalType, //@PrincipalType
                ChangeControlPerformanceTypes.OncePerEnvironment,
                chkActive.Checked ? YNIndicator.Yes : YNIndicator.No,
                this.GetSelectedEnvironmentsCsv());

            this.Response.Redirect("ChangeControl.aspx?changeControlId=" + changeControlId);
        }
    
        private string GetSelectedEnvironmentsCsv()
        {
            // Joins the values of checked items with commas, e.g. checked ids 3 and 7 give "3,7";
            // with nothing checked the result is an empty string.
            var environmentsIds = new List<string>();
            foreach (ListItem item in this.cblEnvironments.Items)
            {
                if (item.Selected)
                    environmentsIds.Add(item.Value);
            }

            return string.Join(",", environmentsIds.ToArray());
        }

        private void EditChangeControl_Init(object sender, EventArgs e)
        {
	        // Without the change-control license feature the visitor is sent to the overview
	        // before any controls are built.
	        if (LicensingInformation.Instance.ChangeControls != true)
	        {
                this.Response.Redirect("Overview.aspx");
		        return;
	        }
    
            if (this.ChangeControlId != null)
            {
                // Edit mode replaces the constructor's create-mode title and relabels the save
                // button.
                this.Page.Title = string.Format("Edit {0} Change Control", ApplicationContext.ApplicationName);
                this.btnSave.Text = "Save Change Control";
            }

            ctlBreadcrumb.Add(ApplicationContext.ApplicationName, ApplicationOverviewPage.BuildUrl(ApplicationId));
            ctlBreadcrumb.Add("Change Controls", "Overview.aspx");
            ctlBreadcrumb.Add((this.ChangeControlId != null ? "Edit" : "Create") + " Change Control", string.Empty);

            // Controls are created in Init on every request, including postbacks, so they exist in
            // time to receive posted values and view state.
            this.txtChangeControlName = new ValidatingTextBox
            {
                Width = 300,
                Required = true
            };
            this.txtGroupName = new ValidatingTextBox
            {
                Width = 300
            };
            this.txtDescription = new ValidatingTextBox
            {
                Width = 300,
                TextMode = TextBoxMode.MultiLine,
                Rows = 10,
                Required = true
            };
            this.txtPrincipal = new DirectoryBrowser
            {
                ID = "txtPrincipal",
                DisplayMode = DirectoryBrowser.DisplayModes.Users,
                DirectoryProviderId = CoreExConfig.DirectoryProvider,
                AllowMultiple = false,
                Required = true
            };
            this.chkActive = new CheckBox
            {
                Checked = true //Default to active state
            };
            // The release is fixed once a change control exists: the dropdown is enabled only in
            // create mode.
            this.ddlReleaseNumber = new DropDownList
            {
                ID = "ddlReleaseNumber",
                Enabled = this.ChangeControlId == null
            };
            this.cblEnvironments = new CheckBoxList();
            // The validator points at the dropdown by its ID, so ddlReleaseNumber must have its ID
            // before this object is created.
            this.rfvReleaseNumber = new StyledRequiredFieldValidator
            {
                ID = "rfvReleaseNumber",
                ControlToValidate = ddlReleaseNumber.ID
            };

            using (var releaseTable = StoredProcs.Releases_GetReleases(this.ApplicationId, null, null).ExecuteDataTable())
            {
                foreach (DataRow row in releaseTable.Rows)
                {
                    this.ddlReleaseNumber.Items.Add(new ListItem {
                        Value = row["Release_Number"].ToString(),
                        Text = row["Release_Name"].ToString()
                    });
                }

                // With no releases, the form and save button are hidden and the notice is shown;
                // returning here also skips loading environments and adding the fields.
                if (this.ddlReleaseNumber.Items.Count == 0)
                {
                    this.ctlNoRelease.Visible = true;
                    this.ctlEditChangeControl.Visible = false;
                    this.btnSave.Visible = false;                    
                    return;
                }
                else
                {
                    // A blank first item means no release is chosen by default, so the user has to
                    // pick one.
                    this.ddlReleaseNumber.Items.Insert(0, string.Empty);
                }
            }

            // Environments are loaded for ApplicationId,
            // which when editing comes from the change control's record.
            using (var environmentsTable = StoredProcs.Environments_GetEnvironments(this.ApplicationId).ExecuteDataTable())
            {
                foreach (DataRow row in environmentsTable.Rows)
                {
                    // Every environment starts checked; in edit mode Load then narrows the
                    // selection to the stored links.
                    this.cblEnvironments.Items.Add(new ListItem((string)row["Environment_Name"], row["Environment_Id"].ToString())
                    {
                        Selected = true //Default to selected
                    });
                }
            }

            //render controls
            ctlEditChangeControl.Add(
                new FormFieldGroup("Release Number",
                    this.ChangeControlId != null ? "The release number cannot be changed once the change control is created." :
                    "The release number associated with the change control.", false,
                    new StandardFormField("Release Number:", ddlReleaseNumber, rfvReleaseNumber)
                ),
                new FormFieldGroup("Change Control Name", "The name to associate with the change control, for example: \"Install RAM\".", false,
                    new StandardFormField("Name:", txtChangeControlName)
                ),
                new FormFieldGroup("Group Name", "The name that will be used to group related change controls, for example: \"Hardware Upgrades\". This name is used by the \"Wait for Change Controls\" action.", false,
                    new StandardFormField("Group:", txtGroupName)
                ),
                new FormFieldGroup("Description", "The description of the process involved that must be completed by the assigned principal.", false,
                    new StandardFormField("Description:", txtDescription)
                ),
                new FormFieldGroup("Responsible Principal", "The user or group that is responsible for performing the change control.", false,
                    new StandardFormField("Principal:", txtPrincipal)
                ),
                new FormFieldGroup("Active", "Determines whether this change control is active.", false,
                    new StandardFormField("Active:", chkActive)
                ),
                new FormFieldGroup("Environments", "Select the environments for which this change control is associated.", true,
                    new StandardFormField("Environments:", cblEnvironments)
                )
            );
        }
    }
}
