/*
 * Renders an application's deployment-plans page: a sorted table of current plans, then an
 * optional "Legacy Plans" section built from legacy deployment-plan data. CreateChildControls
 * reads the application name and both plan sets from DB and checks permissions per row. It then
 * puts everything into MainContent. GetApplicationPlans turns the legacy result into one flat
 * list, and GetLegacyDeploymentPlanName gives each entry its display label. The PlanName query
 * argument, set by BuildUrl, marks one row in either table as "highlight".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans.Legacy;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/plans")]
    [Privobex.Documentation.Tag("deployment-plans")]
    [Privobex.Documentation.Tag("actions")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.DeploymentPlans)]
    internal sealed class ApplicationPlansOverviewPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// planName is optional; passing it adds a PlanName argument, which the matching row uses
        /// to get its highlight class.
        /// </summary>
        public static string BuildUrl(int applicationId, string planName = null)
            => BuildBaseUrl<ApplicationPlansOverviewPage>(applicationId, Arg("PlanName", planName));

        [QueryStringArgument(IsOptional = true)]
        public string PlanName { get; set; }

        protected override void CreateChildControls()
        {
            // The application name is used only for the page title and banner text, e.g. "Web"
            // becomes "Web Plans".
            string name = DB.Applications_GetApplication(this.ApplicationId).Application_Name;
            this.Title = name + " Plans";

            // Rows with a null Application_Id are dropped even though the fetch is scoped to this
            // application, and the rest are sorted by name. The query is enumerated twice: once
            // for the table rows and once for the empty-state Any() check.
            var plans = from p in DB.Plans_GetPlans(this.ApplicationId, PlanTypes.Deployment)
                        where p.Application_Id != null
                        orderby p.Plan_Name
                        select p;
            var table = new StyledTable(
                new StyledTableHeaderRow("Plan Name", "Version", "Last Modified", "Environment", ""),
                from p in plans
                select new StyledTableRow(
                    new PopupHyperlink(PlanEditorPage.BuildUrl(p.Plan_Id, RaftItemType.PlanOfDeployment, p.Plan_Name), p.Plan_Name),
                    new A(PlanVersionsPage.BuildUrl(p.Plan_Id), p.PlanVersion_Id.ToString()),
                    WUtil.FormatFriendlyUserActionTime(p.ModifiedBy_User_Name, p.ModifiedOn_Date),
                    p.Environment_Name ?? "-",
                    new ActionButtonContainer(
                        new ModalHyperLink(EditPlanDetailsPage.BuildUrl(p.Plan_Id), "edit details"),
                        " | ",
                        new ModalHyperLink(DeletePlanPage.BuildUrl(p.Plan_Id), "delete")
                    )
                    {
                        // Edit and delete are checked per row against that plan's own application
                        // and environment, so a user may see these buttons on some rows and not on
                        // others.
                        Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_Edit, null, p.Application_Id, p.Environment_Id, null)
                    }
                )
                {
                    // Exact, case-sensitive match against the query argument: BuildUrl(7,
                    // "Deploy") highlights only the row named "Deploy".
                    Class = p.Plan_Name == this.PlanName ? "highlight" : ""
                },
                new StyledTableRow("There are no plans configured yet.") { Visible = !plans.Any() }
            );

            // A single application-wide Plan_Edit check with no environment decides whether both
            // the "Create Plan" and "Create Legacy Plan" buttons are shown.
            var deployLegacyPlans = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_Edit, null, this.ApplicationId, null, null);

            // The true flag is passed as a YNIndicator to the legacy fetch, and the result is
            // reduced to this application's entries by GetApplicationPlans.
            var legacyPlanInfo = DB.Plans_GetDeploymentPlans((YNIndicator)true);
            var adps = GetApplicationPlans(legacyPlanInfo, this.ApplicationId);
            var legacyTable = new StyledTable(
                new StyledTableHeaderRow("Plan Name", "Script Usage", ""),
                from a in adps
                select new StyledTableRow
                (
                    new PopupHyperlink(EditLegacyPlanPage.BuildUrl(this.ApplicationId, a.DeploymentPlan_Id, a.Workflow_Id, a.Workflow_Step_Sequence), GetLegacyDeploymentPlanName(a))
                    {
                        ScrollBars = true
                    },
                    new Pre("LEGACY::", a.DeploymentPlan_Id),
                    new ActionButtonContainer
                    (
                        new ModalHyperLink(ConvertPlanToOtterScriptPage.BuildUrl(a.DeploymentPlan_Id, GetLegacyDeploymentPlanName(a), this.ApplicationId), "convert"),
                        " | ",
                        new ModalHyperLink(Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Plans.DeleteDeploymentPlanPage.BuildUrl(a.DeploymentPlan_Id), "delete")
                    )
                    {
                        // As with current plans, convert and delete are allowed per legacy row by
                        // that row's application and environment.
                        Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_Edit, null, a.Application_Id, a.Environment_Id, null)
                    }
                )
                {
                    // The + binds before ==, so "LEGACY::" + id is compared as a whole with
                    // PlanName; for example, PlanName "LEGACY::12" highlights plan 12.
                    Class = "LEGACY::" + a.DeploymentPlan_Id == this.PlanName ? "highlight" : ""
                }
            );

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, Title),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Plans", BuildUrl(this.ApplicationId), true),
                        new Tab("Modules", ApplicationTemplatePlansOverviewPage.BuildUrl(this.ApplicationId), false)
                    ),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreatePlanPage.BuildUrl(PlanTypes.Deployment, this.ApplicationId), "Create Plan")
                    ) { Visible = deployLegacyPlans },
                    new Div(
                        new TitledContainer("Legacy Plans",
                            legacyTable,
                            new P("There are no legacy plans to display.") { Visible = adps.Count == 0 }
                        ),
                        new ActionButtonContainer
                        (
                            new PostBackButtonLink("Create Legacy Plan",
                                () =>
                                {
                                    // A legacy plan is created for this application with every
                                    // other argument null. The redirect then reloads this page
                                    // with a plain GET so the new plan is listed.
                                    DB.Plans_CreateOrUpdateDeploymentPlan(null, null, this.ApplicationId, null);
                                    this.Context.Response.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId));
                                }
                            )
                            { Class = "button solid grey" }
                        ) { Visible = deployLegacyPlans }
                    )
                    {
                        // The whole legacy section, including its create button, is hidden unless
                        // the legacy deployment-plans setting is on.
                        Visible = Privobex.BuildMaster.BuildMasterConfig.Legacy.DeploymentPlans
                    }
                )
            );
        }

        /// <summary>
        /// GroupJoin pairs each legacy plan with its application/workflow/environment links; a plan
        /// with no links yields one entry that carries only its id and name. Only entries whose
        /// Application_Id equals applicationId are kept. The plans owned directly by the
        /// application are then appended, each named "LEGACY::" + id. The result is materialized so
        /// the caller can both render it and test Count.
        /// </summary>
        private static IList<ApplicationDeploymentPlans> GetApplicationPlans(Privobex.BuildMaster.Data.DB.Outputs.Plans_GetDeploymentPlans legacyPlanInfo, int applicationId)
        {
            var query = legacyPlanInfo.DeploymentPlans.GroupJoin(
                            legacyPlanInfo.ApplicationDeploymentPlans,
                            plan => plan.DeploymentPlan_Id,
                            adp => adp.DeploymentPlan_Id,
                            (plan, g) =>
                            {
                                // When a plan has link rows, those rows are returned as they are,
                                // so one plan can produce several entries, one per link.
                                if (g.Any())
                                    return g;
                                return new[]
                                {
                                    new ApplicationDeploymentPlans()
                                    {
                                        DeploymentPlan_Id = plan.DeploymentPlan_Id,
                                        DeploymentPlan_Name = plan.DeploymentPlan_Name
                                    }
                                };
                            }
                            ).SelectMany(p => p).Where(p => p.Application_Id == applicationId)
                        .Concat(
                            from p in legacyPlanInfo.DeploymentPlans
                            where p.Application_Id == applicationId
                            select new ApplicationDeploymentPlans()
                            {
                                DeploymentPlan_Id = p.DeploymentPlan_Id,
                                DeploymentPlan_Name = "LEGACY::" + p.DeploymentPlan_Id
                            }
                )
                .ToList();

            return query;
        }
        private static string GetLegacyDeploymentPlanName(ApplicationDeploymentPlans a)
        {
            // A set name is shown as it is if it is one of the "LEGACY::" names built in
            // GetApplicationPlans, and otherwise with a "Global: " prefix, e.g. "Nightly" becomes
            // "Global: Nightly".
            if (a.DeploymentPlan_Name != null)
            {
                return a.DeploymentPlan_Name.StartsWith("LEGACY::") ? a.DeploymentPlan_Name : ("Global: " + a.DeploymentPlan_Name);
            }
            else if (String.IsNullOrEmpty(a.Application_Name) && String.IsNullOrEmpty(a.Workflow_Name) && String.IsNullOrEmpty(a.Environment_Name))
            {
                return "Anonymous: #" + a.DeploymentPlan_Id;
            }
            else
            {
                return a.Application_Name + " " + a.Workflow_Name + " " + a.Environment_Name;
            }
        }
    }
}
