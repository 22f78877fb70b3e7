/*
 * Renders the global plans page, which has two sections: Global Plans listed from raft items, and
 * legacy deployment plans read from the database. Users without Plans_ViewContents get only a
 * warning. For everyone else, the Plans_ManageDefinition result sets Visible on the edit, delete,
 * convert and create controls, so these are hidden rather than left out of the page. The optional
 * PlanName argument highlights matching rows in either table. Legacy rows are matched by the
 * "LEGACY::" plus id form. The legacy data is always queried, even though its whole section is
 * hidden when the legacy configuration flag is off.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans.Legacy;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Rafts;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans")]
    [PageTitle("Global Plans")]
    internal sealed class PlansOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// A null planName is passed as-is, and the argument is declared optional.
        /// </summary>
        public static string BuildUrl(string planName = null)
        {
            return HttpArgumentProvider.BuildUrl<PlansOverviewPage>(Arg("PlanName", planName));
        }

        [QueryStringArgument(IsOptional = true)]
        public string PlanName { get; set; }

        protected override void CreateChildControls()
        {
            // The early return below means no plan data is loaded for users who lack view rights.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ViewContents))
            {
                this.MainContent.Add(
                    new Banner("Global Plans"),
                    new ContentContainer(
                        InfoBox.Warning(
                            new P($"Your account ({((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name}) does not the necessary privileges (Plans_ViewContents) to view plans.")
                        )
                    )
                );

                return;
            }

            bool canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ManageDefinition);
            // OrderBy is deferred, so each later enumeration, namely the two Any calls and the
            // table rows, sorts the items again.
            var plans = RaftItems.GetItems(ApplicationId.Global, RaftItemType.Plan).OrderBy(p => p.Name);
            var infoBox = new InfoBox(InfoBoxType.Information, "No Global Plans have been configured. A Global Plan is a plan that can be accessed by " +
                "any application or scheduled task and can perform numerous tasks using OtterScript.")
            { Visible = !plans.Any() };

            var list = new StyledTable(
                new StyledTableHeaderRow("Plan Name", "Version", "Last Modified", ""),
                from p in plans
                select new StyledTableRow(
                    new PopupHyperlink(PlanEditorPage.BuildUrl(p.RaftItemId), p.Name),
                    new A(Rafts.ListRaftItemVersionsPage.BuildUrl(p.RaftItemId), p.ItemVersion),
                    WUtil.FormatFriendlyUserActionTime(p.ModifiedByUser, p.LastWriteTime.UtcDateTime),
                    new ActionButtonContainer(
                        new ModalHyperLink(DeletePlanPage.BuildUrl(p.RaftItemId), "delete")
                    )
                    {
                        // The delete link is still built when editing is not allowed; it is only
                        // hidden.
                        Visible = canEdit
                    }
                )
                {
                    // This is an exact, case-sensitive name match against the query argument.
                    Class = (p.Name == this.PlanName) ? "highlight" : ""
                }
            )
            { Visible = plans.Any() };

            var resultSet = DB.Plans_GetDeploymentPlans(true);
            // Each deployment plan is grouped with its application links. A plan with no links
            // becomes one stand-alone row holding only its id and name, so it still gets listed. A
            // plan with two links produces two rows. SelectMany flattens the groups, and ToList
            // fixes the result so the Count check below does not re-run the join.
            var legacyPlans = resultSet
                .DeploymentPlans
                .GroupJoin(
                    resultSet.ApplicationDeploymentPlans,
                    plan => plan.DeploymentPlan_Id,
                    adp => adp.DeploymentPlan_Id,
                    (plan, g) => !g.Any() ? new[] { new ApplicationDeploymentPlans { DeploymentPlan_Id = plan.DeploymentPlan_Id, DeploymentPlan_Name = plan.DeploymentPlan_Name } } : g
                )
                .SelectMany(p => p)
                .ToList();

            var legacyTable = new StyledTable(
                new StyledTableHeaderRow("Plan Name", "Script Usage", ""),
                from a in legacyPlans
                select new StyledTableRow(
                    canEdit ? new PopupHyperlink(EditLegacyPlanPage.BuildUrl(a.Application_Id, a.DeploymentPlan_Id, a.Workflow_Id, a.Workflow_Step_Sequence), GetLegacyDeploymentPlanName(a)) { ScrollBars = true } : (object)new I(GetLegacyDeploymentPlanName(a)),
                    new Pre("LEGACY::", a.DeploymentPlan_Id),
                    new ActionButtonContainer(
                        new ModalHyperLink(ConvertPlanToOtterScriptPage.BuildUrl(a.DeploymentPlan_Id, GetLegacyDeploymentPlanName(a)), "convert"),
                        " | ",
                        new ModalHyperLink(Administration.Plans.DeleteDeploymentPlanPage.BuildUrl(a.DeploymentPlan_Id), "delete")
                    )
                    {
                        Visible = canEdit
                    }
                )
                {
                    // A plan with several application links spans several rows, and every one of
                    // them is highlighted.
                    Class = ($"LEGACY::{a.DeploymentPlan_Id}" == this.PlanName) ? "highlight" : ""
                }
            );

            this.MainContent.Add(
                new Banner("Global Plans"),
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.Plans),
                    infoBox,
                    list,
                    new ActionButtonContainer(new OpenModalButtonLink(Scripts.CreateScriptPage.BuildUrl(RaftItemType.Plan), "Create Plan"))
                    {
                        Visible = canEdit
                    },
                    new Div(
                        new TitledContainer(
                            "Legacy Plans",
                            legacyTable,
                            new P("There are no legacy plans to display.") { Visible = legacyPlans.Count == 0 }
                        ),
                        new ActionButtonContainer(
                            new PostBackButtonLink("Create Legacy Plan", () =>
                            {
                                // The stored procedure is called with no arguments. The redirect
                                // then reloads the overview without a PlanName, so no row is
                                // highlighted.
                                DB.Plans_CreateOrUpdateDeploymentPlan();
                                HttpResponseExtensions.RedirectAndCompleteRequest(this.Context.Response, PlansOverviewPage.BuildUrl());
                            })
                            {
                                Class = "button solid grey",
                                Visible = canEdit
                            }
                        )
                    )
                    {
                        // Hides the whole legacy section, including its create button, while the
                        // data above is still queried.
                        Visible = BuildMasterConfig.Legacy.DeploymentPlans
                    }
                )
            );
        }

        /// <summary>
        /// Builds the display name in order of precedence. A non-null DeploymentPlan_Name gives
        /// "Global: " plus that name, including an empty name. Failing that, if the application,
        /// workflow and environment names are all empty, the result is "Anonymous: #" plus the id,
        /// so id 7 gives "Anonymous: #7". Otherwise the three names are joined with spaces, and a
        /// null part becomes empty text: application "Web", no workflow and environment "Prod" give
        /// "Web  Prod".
        /// </summary>
        private static string GetLegacyDeploymentPlanName(ApplicationDeploymentPlans a)
        {
            if (a.DeploymentPlan_Name != null)
                return "Global: " + a.DeploymentPlan_Name;
            else if (string.IsNullOrEmpty(a.Application_Name) && string.IsNullOrEmpty(a.Workflow_Name) && string.IsNullOrEmpty(a.Environment_Name))
                return "Anonymous: #" + a.DeploymentPlan_Id.ToString();
            else
                return a.Application_Name + " " + a.Workflow_Name + " " + a.Environment_Name;
        }
    }
}
