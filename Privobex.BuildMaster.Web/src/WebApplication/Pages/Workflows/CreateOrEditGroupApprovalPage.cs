/*
 * Builds a modal form for adding or changing a promotion requirement that a set number of members
 * of one group must approve. When RequirementId is present, the form is filled from the
 * requirements listed for the environment and workflow. Otherwise it starts empty with a count of
 * 1. The Save handler writes the group, count and description through one create-or-update stored
 * procedure and passes RequirementId along, so one path serves both create and edit, then closes
 * the modal.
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
    [ModalPage(MinimumWidth=640, MinimumHeight=480)]
    [PageTitle("Create Group Approval")]
    [CanonicalUrl("/workflows/approvals/edit-group")]
    [Tag("workflows")]
    [Tag("approvals")]
    [Tag("security")]
    internal sealed class CreateOrEditGroupApprovalPage : WorkflowsPageBase
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? RequirementId { get; set; }

        /// <summary>
        /// RequirementId is optional on the page, so a URL built without it opens the form in
        /// create mode.
        /// </summary>
        public static string BuildUrl(int environmentId, int? workflowId = null, int? requirementId = null)
        {
            return BuildBaseUrl<CreateOrEditGroupApprovalPage>(Arg("EnvironmentId", environmentId), Arg("WorkflowId", workflowId), Arg("RequirementId", requirementId));
        }

        protected override void CreateChildControls()
        {
            string initialPrincipal = null;
            string initialDescription = null;
            int initialUserCount = 1;
            if (this.RequirementId != null)
            {
                // First throws when no requirement for this environment and workflow has the given
                // id, so an id from elsewhere fails the page instead of showing a blank edit form.
                BuildPromotionRequirements_Extended requirement = StoredProcs.Promotions_GetRequirements(this.EnvironmentId, this.WorkflowId).Execute().First(r => r.Requirement_Id == this.RequirementId);
                initialPrincipal = requirement.Principal_Name;
                initialDescription = requirement.Requirement_Description;
                // A stored null count falls back to 1, the same value a new requirement starts
                // with.
                initialUserCount = requirement.RequiredInGroup_Count ?? 1;
            }

            var txtPrincipal = new PrincipalPicker
            {
                PrincipalTypeFilter = PrincipalPickerFilter.Group,
                SelectedPrincipal = initialPrincipal
            };

            var txtUserCount = new ValidatingTextBox
            {
                Required = true,
                Type = ValidationDataType.Integer,
                Text = initialUserCount.ToString()
            };
            // The {X} and {group} placeholders in DefaultText are only filled in at save time,
            // from the current count and group.
            var txtDescription = new ValidatingTextBox
            {
                DefaultText = "Build must be approved by {X} member(s) of the {group} group.",
                Text = initialDescription
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            btnSave.Click += (s, e) =>
                {
                    StoredProcs.Promotions_CreateOrUpdateRequirement(
                            promotionId: this.EnvironmentId, 
                            requirementDescription: Util.CoalesceStr(txtDescription.Text, txtDescription.DefaultText.Replace("{group}", txtPrincipal.SelectedPrincipal).Replace("{X}", txtUserCount.Text)),
                            workflowId: this.WorkflowId,
                            requiredInGroupName: txtPrincipal.SelectedPrincipal, 
                            requiredInGroupUsers: int.Parse(txtUserCount.Text), 
                            requirementTypeName: null, 
                            requirementId: this.RequirementId
                        ).Execute();

                    this.CloseModalWindow(false);
                };

            // The fields are added in form order, and the Save button sits beside the plain close
            // button.
            this.MainContent.Add(
                new SlimFormField("Group:", txtPrincipal),
                new SlimFormField("User approvals required:", txtUserCount),
                new SlimFormField("Description:", txtDescription),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
