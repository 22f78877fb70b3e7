/*
 * Builds a modal form that creates or updates a promotion requirement naming a single user as
 * approver for one environment step of a workflow. When RequirementId is given, the existing
 * requirement is found among that environment's and workflow's requirements and used to prefill
 * the user picker and description. Saving sends the chosen user and description to the same
 * create-or-update procedure the group approval form uses, then closes the dialog.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    /// <summary>
    /// Modal dialog for adding or editing an approval that names a single user.
    /// </summary>
    [ModalPage(MinimumWidth=640, MinimumHeight=480)]
    [PageTitle("Create Group Approval")]
    [CanonicalUrl("/workflows/approvals/edit-user")]
    [Tag("workflows")]
    [Tag("approvals")]
    [Tag("security")]
    internal sealed class CreateOrEditUserApprovalPage : WorkflowsPageBase
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }
        /// <summary>
        /// When absent, the page creates a new requirement; when present, the save updates that
        /// requirement.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? RequirementId { get; set; }

        /// <summary>
        /// Leaving requirementId null gives a link that opens an empty form for a new approval.
        /// </summary>
        public static string BuildUrl(int environmentId, int? workflowId = null, int? requirementId = null)
        {
            return BuildBaseUrl<CreateOrEditUserApprovalPage>(Arg("EnvironmentId", environmentId), Arg("WorkflowId", workflowId), Arg("RequirementId", requirementId));
        }

        protected override void CreateChildControls()
        {
            // Both start null, so on the create path the picker has no selection and the
            // description is blank.
            string initialPrincipal = null;
            string initialDescription = null;
            if (this.RequirementId != null)
            {
                // First throws if the requirement id does not belong to this environment and
                // workflow.
                BuildPromotionRequirements_Extended requirement = StoredProcs.Promotions_GetRequirements(this.EnvironmentId, this.WorkflowId).Execute().First(r => r.Requirement_Id == this.RequirementId);
                initialPrincipal = requirement.Principal_Name;
                initialDescription = requirement.Requirement_Description;
            }

            // The filter limits the picker to users, so the stored principal name is always a user
            // rather than a group.
            var txtPrincipal = new PrincipalPicker
            {
                PrincipalTypeFilter = PrincipalPickerFilter.User,
                SelectedPrincipal = initialPrincipal
            };

            // With {user} set to ops1, a blank description is saved as "Build must be approved by
            // ops1 before it is promoted."
            var txtDescription = new ValidatingTextBox
            {
                DefaultText = "Build must be approved by {user} before it is promoted.",
                Text = initialDescription
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            // A blank description is replaced by the template with {user} set to the chosen user.
            btnSave.Click += (s, e) =>
                {
                    // The user name goes in the group-name column, and the group count stays null,
                    // which sets this apart from a group approval.
                    StoredProcs.Promotions_CreateOrUpdateRequirement(
                            promotionId: this.EnvironmentId, 
                            requirementDescription: Util.CoalesceStr(txtDescription.Text, txtDescription.DefaultText.Replace("{user}", txtPrincipal.SelectedPrincipal)),
                            workflowId: this.WorkflowId,
                            requiredInGroupName: txtPrincipal.SelectedPrincipal, 
                            requiredInGroupUsers: null, 
                            requirementTypeName: null, 
                            requirementId: this.RequirementId
                        ).Execute();

                    // If the stored procedure throws, this line is not reached and the dialog
                    // stays open.
                    this.CloseModalWindow(false);
                };

            // Cancelling through the close button leaves without calling the stored procedure.
            this.MainContent.Add(
                new SlimFormField("User:", txtPrincipal),
                new SlimFormField("Description:", txtDescription),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
