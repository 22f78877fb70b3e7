/*
 * Provides two administration pages for one deployment plan, each identified by a DeploymentPlanId
 * query string argument. The delete page loads the plan and resolves the applications that
 * reference it. It then shows a confirmation dialog whose postback button deletes the plan and
 * closes the modal window. The edit page uses the plan's name for its title and breadcrumb and
 * passes the id to a DeploymentPlanEditor control. It admits users who may either modify or view
 * plans.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans;
using Privobex.Documentation;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using D = Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Plans
{
    [ModalPage(Height = 300)]
    [PageTitle("Delete Deployment Plan")]
    [CanonicalUrl("/administration/plans/delete-plan")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyPlans)]
    [Tag("deployment-plans")]
    internal sealed class DeleteDeploymentPlanPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int DeploymentPlanId { get; set; }

        /// <summary>
        /// Fills the DeploymentPlanId argument, which the page reads back as a required query
        /// string value.
        /// </summary>
        public static string BuildUrl(int deploymentPlanId)
        {
            return BuildBaseUrl<DeleteDeploymentPlanPage>(Arg("DeploymentPlanId", deploymentPlanId));
        }

        protected override void CreateChildControls()
        {
            var plan = DB.Plans_GetDeploymentPlan(this.DeploymentPlanId);

            // A plan can list the same application more than once, so ids are deduplicated before
            // the join. For rows naming applications 4, 4 and 7, the join yields two applications,
            // 4 and 7, in that order.
            var appIds = plan.ApplicationDeploymentPlans.Select(p => p.Application_Id).Distinct();
            // The join is lazy: the application list is fetched and matched only when the query is
            // enumerated.
            var applications = from p in appIds
                               join a in DB.Applications_GetApplications(null)
                               on p equals a.Application_Id
                               select a;

            // Materializing once lets the Count checks and the list rendering below share one
            // result instead of re-running the query and its database call each time.
            var apps = applications.ToList();

            var deleteButton = new PostBackButtonLink { InnerText = "Yes, Delete Deployment Plan" };
            // The handler deletes the plan first and only then closes the dialog.
            deleteButton.Click += (s, e) =>
            {
                DB.Plans_DeleteDeploymentPlan(this.DeploymentPlanId);
                this.CloseModalWindow();
            };

            // The box is a warning only while applications still reference the plan; otherwise it
            // is informational and the application list is hidden.
            this.MainContent.Add(
                new InfoBox(
                    apps.Count > 0 ? InfoBoxType.Warning : InfoBoxType.Information,
                    new P("Deleting a deployment plan is a permanent operation. If you have not exported this plan, there will be no way to recover it."),
                    new Div(
                        new P("This plan is currently the deployment plan for the following applications:"),
                        new Ul(apps.Select(a => new Li(a.Application_Name + Util.ConcatNE(" (", a.ApplicationGroup_Name, ")"))))
                    )
                    {
                        Visible = apps.Count > 0
                    },
                    new P("Are you sure you want to delete this deployment plan?")
                ),
                new ActionButtonContainer(deleteButton, new CloseModalButtonLink())
             );
        }
    }

    [PageTitle("Edit Deployment Plan")]
    [CanonicalUrl("/administration/plans/edit-plan")]
    [Tag("deployment-plans")]
    internal sealed class EditDeploymentPlanPage : BuildMasterPage, IPrivilegesValidator
    {
        [QueryStringArgument]
        public int DeploymentPlanId { get; set; }

        public static string BuildUrl(int deploymentPlanId)
        {
            return HttpArgumentProvider.BuildUrl<EditDeploymentPlanPage>(Arg("DeploymentPlanId", deploymentPlanId));
        }

        protected override void CreateChildControls()
        {
            // First() throws when the result holds no plan row, so an unknown id fails here
            // instead of rendering an empty editor.
            var plan = DB.Plans_GetDeploymentPlan(this.DeploymentPlanId).DeploymentPlans.First();
            // Only named plans get a custom title; unnamed ones keep the title from the attribute.
            if (!string.IsNullOrEmpty(plan.DeploymentPlan_Name))
                Title = "Edit " + plan.DeploymentPlan_Name + " Deployment Plan";

            // For plan 12 with no name, the fallback label reads "(unnamed plan #12)".
            var name = plan.DeploymentPlan_Name.CoalesceString("(unnamed plan #" + plan.DeploymentPlan_Id + ")");

            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, { "Deployment Plans", DeploymentPlanListPage.BuildUrl() }, name },
                new DeploymentPlanEditor { DeploymentPlanId = this.DeploymentPlanId }
            );
        }

        /// <summary>
        /// Access is granted when the user may perform either ModifyPlans or ViewPlans, with null
        /// passed for every scope argument of each check.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ModifyPlans, null, null, null, null)
                && !WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewPlans, null, null, null, null))
            {
                // The denial names ViewPlans and the user's directory name; the cast throws
                // InvalidCastException if UserInfo is not an IUserDirectoryPrincipal.
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.ViewPlans, ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name);
            }
        }
    }
}
