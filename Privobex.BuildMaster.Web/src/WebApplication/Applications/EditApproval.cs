/*
 * A pop-up page that creates or edits one promotion approval requirement for a workflow's
 * environment, chosen by the workflowId, environmentId and approvalSequence query values. On first
 * load it reads the environment and, when the sequence is above zero, fills the form from the
 * first matching requirement row and hides the approval type choice. On every load it relabels the
 * name field for user ("U") or group ("G") approvals. Saving sends the form to
 * Workflows_AddOrRemoveApproval and closes the window, unless the procedure reports a duplicate
 * while creating, in which case an info box stays open instead.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Approvals;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Extensions;

namespace Privobex.BuildMaster.Web.WebApplication.Applications
{
    [Tag("approvals")]
    public class EditApproval : HereticalPopUpPageBase
    {
        /// <summary>
        /// Loads the workflow row only when ApplicationId is first read, so the stored procedure
        /// runs at most once per page instance; First() throws if the workflow id matches no row.
        /// </summary>
        private Lazy<Privobex.BuildMaster.Data.Tables.Workflows_Extended> getWorkflow;

        protected InfoBox ctlApprovalExists;
        protected FormFieldGroup ApprovalTypeFormFieldGroup;
        protected StandardFormField StandardFormField2;
        protected DropDownList ddlApprovalType;
        protected UpgradeOverviewSlim ctlLicensing;
        protected Button btnApprovalType;
        protected FormFieldGroup ctlPrincipalNameFieldGroup;
        protected StandardFormField ctlNameFormField;
        protected DirectoryBrowser txtName;
        protected FormFieldGroup ctlGroupMembersFieldGroup;
        protected Privobex.Web.Controls.ValidatingTextBox txtUsersInGroup;
        protected FormFieldGroup ApprovalDescriptionFormFieldGroup;
        protected StandardFormField StandardFormField1;
        protected Privobex.Web.Controls.ValidatingTextBox txtDescription;
        protected FormFieldGroup OrApprovalFormFieldGroup;
        protected CheckBox chkOrGroup;
        protected Button btnSave;
        protected Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink CloseModalButtonLink1;

        private int WorkflowId
        {
            get
            {
                return parseQueryStringId("workflowId", true);
            }
        }

        protected override int EnvironmentId
        {
            get
            {
                return parseQueryStringId("environmentId", true);
            }
        }

        private int ApprovalSequence
        {
            get
            {
                // Unlike the other two ids this is read without the true flag; a value of 0 means
                // the page creates a new approval, as the > 0 check on load and NullIf(0) on save
                // both rely on.
                return parseQueryStringId("approvalSequence");
            }
        }

        public EditApproval()
        {
            // The lambda reads WorkflowId only when Value is first used, by which time the query
            // string is available.
            getWorkflow = new Lazy<Privobex.BuildMaster.Data.Tables.Workflows_Extended>(() => StoredProcs.Workflows_GetWorkflow(WorkflowId).Execute().Workflows_Extended.First());
            this.Load += new EventHandler(EditApproval_Load);
        }

        public override int ApplicationId
        {
            get
            {
                return this.getWorkflow.Value.Application_Id;
            }
        }

        private void EditApproval_Load(object sender, EventArgs e)
        {
            ctlLicensing.PlusFeatureCode = Data.Domains.UpgradeCodes.GroupApprovals;
            // Hands the approval type list to the licensing control under the group approvals
            // upgrade code, so that control can disable it.
            ctlLicensing.ControlsToDisable.Add(this.ddlApprovalType);

            // show Or Approval options if the setting is enabled
            if (WebConfig.OrApprovalsEnabled)
            {
                OrApprovalFormFieldGroup.Visible = true;
                // Clearing EndGroup on the description group lets the now-visible Or group follow
                // it.
                ApprovalDescriptionFormFieldGroup.EndGroup = false;
            }

            if (!IsPostBack)
            {
                var env = StoredProcs.Environments_GetEnvironment(EnvironmentId).ExecuteDataRow();
                // A missing environment stops the page, since its name is needed for the title.
                if (env == null) throw new InvalidOperationException("Environment not found.");

                this.txtName.DirectoryProviderId = global::Privobex.BuildMaster.Configuration.CoreExConfig.DirectoryProvider;

                if (ApprovalSequence > 0)
                {
                    // DataTable.Select takes a filter expression; for sequence 3 it is
                    // "Approval_Sequence = 3".
                    var rows =
                        StoredProcs.Workflows_GetPromotionApprovalRequirements(WorkflowId, EnvironmentId).ExecuteDataTable()
                            .Select(string.Format("{0} = {1}", "Approval_Sequence", ApprovalSequence));

                    // Only the first matching row is used; with no match the fields keep their
                    // defaults but the page still acts as an edit.
                    foreach (var requirement in rows)
                    {
                        txtName.Text = (string)requirement["User_Name"];
                        txtDescription.Text = requirement["Approval_Description"].ToString();
                        ddlApprovalType.SelectedValue = (string)requirement["ApprovalType_Code"];
                        txtUsersInGroup.Text = requirement["RequiredInGroup_Count"].ToString();
                        // The checkbox is ticked only when Or_Indicator equals YN.Yes.
                        chkOrGroup.Checked = requirement["Or_Indicator"].Equals(Data.Domains.YN.Yes);
                        break; // only check for the 'first'-entry
                    }

                    Title = "Edit Approval for " + env["Environment_Name"];
                    // The approval type cannot be changed once an approval exists.
                    ApprovalTypeFormFieldGroup.Visible = false;
                }
                else
                {
                    Title = "Create Approval for " + env["Environment_Name"];
                }
            }

            // Runs on every request, postbacks included, so a changed type selection relabels the
            // form; any value other than "U" shows groups.
            this.txtName.DisplayMode = this.ddlApprovalType.SelectedValue == "U" ?  DirectoryBrowser.DisplayModes.Users :  DirectoryBrowser.DisplayModes.Groups;
            // Cleared first so an unknown type, which hits the default branch, leaves no stale
            // description.
            this.ctlPrincipalNameFieldGroup.Description = null;

            switch (ddlApprovalType.SelectedValue)
            {
                case "U":
                    this.ctlPrincipalNameFieldGroup.Name = "User Name";
                    this.ctlPrincipalNameFieldGroup.Description = "Enter the name of the user required for approval.";
                    this.ctlGroupMembersFieldGroup.Visible = false;
                    this.ctlNameFormField.LabelText = "User Name:";
                    break;

                case "G":
                    this.ctlPrincipalNameFieldGroup.Name = "Group Name";
                    this.ctlPrincipalNameFieldGroup.Description = "Enter the name of a group with one or more users required for approval.";
                    this.ctlGroupMembersFieldGroup.Visible = true;
                    this.ctlNameFormField.LabelText = "Group Name:";
                    break;

                default:
                    break;
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            if (!IsValid)
                return;

            // Only group approvals send a member count; for example "2" gives 2, while user
            // approvals send null. int.Parse throws on text that is not a whole number.
            int? requiredInGroup = ddlApprovalType.SelectedValue == "G" ? int.Parse(txtUsersInGroup.Text) : (int?)null;

            // A creation passes null as the sequence (from 0), and a blank or whitespace-only
            // description becomes "Approved by " plus the entered name.
            var proc = StoredProcs.Workflows_AddOrRemoveApproval(WorkflowId, EnvironmentId, ApprovalSequence.NullIf(0),
                txtName.Text, txtDescription.Text.Trim().CoalesceStr("Approved by " + txtName.Text),
                ddlApprovalType.SelectedValue, chkOrGroup.Checked ? Privobex.BuildMaster.Data.Domains.YN.Yes : Privobex.BuildMaster.Data.Domains.YN.No,
                requiredInGroup, "A", null);
            proc.ExecuteNonQuery();

            // Reset on each save so a warning from an earlier attempt does not linger.
            this.ctlApprovalExists.Visible = false;

            // A duplicate only blocks creation; when editing, the indicator is ignored and the
            // window closes.
            if (proc.AlreadyExists_Indicator.Equals(Data.Domains.YN.Yes) 
            && this.ApprovalSequence == 0)
            {
                this.ctlApprovalExists.Visible = true;
                return;
            }

            this.CloseWindow(true);             
            
        }
           
        protected override Privobex.BuildMaster.Web.Security.SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.Workflow_Execute_AddWorkflowSteps }; }
        }
    }
}
