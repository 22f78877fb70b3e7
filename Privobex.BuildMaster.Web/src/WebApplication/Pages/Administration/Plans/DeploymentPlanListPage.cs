using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Plans
{
    /// <summary>
    /// Lists the deployment plans with the applications that use each; renaming, deleting and
    /// creating need ModifyPlans.
    /// </summary>
    [PageTitle("Deployment Plans")]
    [CanonicalUrl("/administration/plans")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewPlans)]
    [Tag("deployment-plans")]
    internal sealed class DeploymentPlanListPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<DeploymentPlanListPage>();
        }

        protected override void CreateChildControls()
        {
            var plans = DB.Plans_GetDeploymentPlans(Domains.YN.Yes);
            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ModifyPlans);

            var tblPlans = new StyledTable(new StyledTableHeaderRow("Deployment Plan", "Used By", new StyledTableHeaderCell())) { IsIdRequired = true };
            foreach (var plan in plans.DeploymentPlans)
            {
                var usedBy = plans.ApplicationDeploymentPlans
                    .Where(p => p.DeploymentPlan_Id == plan.DeploymentPlan_Id)
                    .Select(p => p.Application_Name)
                    .Distinct();

                tblPlans.Rows.Add(
                    new StyledTableRow(
                        new A(EditDeploymentPlanPage.BuildUrl(plan.DeploymentPlan_Id), plan.DeploymentPlan_Name.CoalesceString("(unnamed plan #" + plan.DeploymentPlan_Id + ")")),
                        string.Join(", ", usedBy),
                        new ActionButtonContainer(
                            new SmallEditButton { UpdateOnClose = tblPlans, Href = CreateDeploymentPlanPage.BuildUrl(plan.DeploymentPlan_Id) },
                            new SmallDeleteButton { UpdateOnClose = tblPlans, Href = DeleteDeploymentPlanPage.BuildUrl(plan.DeploymentPlan_Id) }
                        ) { Visible = canEdit }
                    )
                );
            }

            if (plans.DeploymentPlans.Count == 0)
                tblPlans.Rows.Add(new StyledTableRow(new StyledTableCell("There are no deployment plans.") { ColumnSpan = 3 }));

            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, this.Title },
                new ContentContainer(
                    tblPlans,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateDeploymentPlanPage.BuildUrl(), "Create Deployment Plan")
                    ) { Visible = canEdit }
                )
            );
        }
    }
}
