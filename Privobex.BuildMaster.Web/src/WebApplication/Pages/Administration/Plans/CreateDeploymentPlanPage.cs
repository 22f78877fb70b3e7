/*
 * Shows a modal form that creates a deployment plan or, when a DeploymentPlanId is in the query
 * string, renames that plan. That optional id decides three things: which plan is loaded to
 * prefill the form, the page title, and the id passed to the create-or-update call on Save. After
 * saving, the modal closes to the new plan's edit page when creating, or to the plan list when
 * renaming.
 */
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Plans
{
    [ModalPage(Height = 250), PageTitle("Create Deployment Plan"), CanonicalUrl("/administration/plans/create-plan")]
    [Tag("deployment-plans")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDeploymentPlans)]
    internal sealed class CreateDeploymentPlanPage : BuildMasterPage
    {
        /// <summary>
        /// Null means create; a value means the page works on that existing plan.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? DeploymentPlanId { get; set; }

        public static string BuildUrl(int? deploymentPlanId = null)
        {
            return BuildBaseUrl<CreateDeploymentPlanPage>(Arg("DeploymentPlanId", deploymentPlanId));
        }

        protected override void CreateChildControls()
        {
            // The plan is loaded only when an id is given; First throws if the lookup returns no
            // plan row, so an unknown id fails here before any control is built.
            var template = this.DeploymentPlanId == null ? null : DB.Plans_GetDeploymentPlan(this.DeploymentPlanId).DeploymentPlans.First();

            var txtName = new Privobex.Web.Controls.ValidatingTextBox
            {
                Required = true,
                MaxLength = 50,
                Text = template?.DeploymentPlan_Name
            };
            // Unchecked for a new plan, because a null template makes the comparison false.
            var chkAllowLocalChanges = new CheckBox
            {
                Text = "Allow this deployment plan to be edited from within any application that uses it",
                Checked = template?.AllowLocalChanges_Indicator == YNIndicator.Yes
            };

            if (template != null)
            {
                this.Title = "Rename Deployment Plan";
            }

            var saveButton = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Save",
            };

            saveButton.Click += (s, e) =>
            {
                string name = txtName.Text;
                // The bool from the checkbox is converted to a YNIndicator by that type's implicit
                // conversion.
                YNIndicator allowLocalChanges = chkAllowLocalChanges.Checked;
                // Passing the page's id updates that plan, while null creates a new one; the
                // returned id is used below to open the new plan.
                int id = DB.Plans_CreateOrUpdateDeploymentPlan(name, allowLocalChanges, null, this.DeploymentPlanId).Value;
                this.CloseModalWindow(this.DeploymentPlanId == null ? EditDeploymentPlanPage.BuildUrl(id) : DeploymentPlanListPage.BuildUrl());
            };

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Options:", chkAllowLocalChanges),
                new ActionButtonContainer(
                    saveButton,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
