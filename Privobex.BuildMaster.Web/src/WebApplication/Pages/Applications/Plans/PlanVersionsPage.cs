/*
 * Lists the saved versions of a single plan, with links to compare each one against the current
 * version and to open it in the editor. The plan is loaded and checked for view rights before
 * anything is built. A Count select limits how many versions are fetched. That select is wired
 * into a SimpleFilter over the table and also placed in the banner. The banner links back to the
 * application's plan list when the plan belongs to an application, and otherwise is a plain title
 * bar.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
using Privobex.BuildMaster.Rafts;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [Privobex.Web.PageFree.CanonicalUrl("/plans/versions")]
    internal sealed class PlanVersionsPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int planId) => HttpArgumentProvider.BuildUrl<PlanVersionsPage>(Arg("PlanId", planId));

        [QueryStringArgument]
        public int PlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        protected override void CreateChildControls()
        {
            // A missing plan id ends the request with HTTP 404 before any privilege check.
            var plan = DB.Plans_GetPlan(this.PlanId) ?? throw new HttpException(404, "Plan not found");

            // View rights are checked against the plan's own application and environment;
            // Plan_Edit only changes the link text from "view" to "edit".
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Plan_View, null, plan.Application_Id, plan.Environment_Id, null);

            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_Edit, null, plan.Application_Id, plan.Environment_Id, null);
            var table = new StyledTable(new StyledTableHeaderRow("Version", "Modified", ""));
            bool hasData = false;

            // Count is free text from the query string; "all" from the filter lists every version,
            // and anything else ParseInt cannot read falls back to 25.
            foreach (var version in new DB.Context(false).Plans_GetPlanVersions(this.PlanId, string.Equals(this.Count, "all", StringComparison.OrdinalIgnoreCase) ? int.MaxValue : (AH.ParseInt(this.Count) ?? 25)))
            {
                // The versions are streamed from the DB context, so the empty case is tracked
                // while the loop runs rather than by counting first.
                hasData = true;

                table.Rows.Add(new StyledTableRow(
                    version.PlanVersion_Id,
                    WUtil.FormatFriendlyUserActionTime(version.ModifiedBy_User_Name, version.ModifiedOn_Date),
                    new ActionButtonContainer(
                        new Span(
                            new A(ComparePlanVersionsPage.BuildUrl(plan, version), "compare with current"),
                            " | "
                        ) { Visible = plan.PlanVersion_Id != version.PlanVersion_Id },
                        new PopupHyperlink(PlanEditorPage.BuildUrl(new RaftItemId(RaftId.DefaultRaftId, plan.Application_Id, plan.PlanType_Code == PlanTypes.Deployment ? RaftItemType.PlanOfDeployment : RaftItemType.Plan, plan.Plan_Name), version.PlanVersion_Id.ToString()), canEdit ? "edit" : "view")
                    )
                ));
            }

            if (!hasData)
            {
                // The message cell spans 3 columns, matching the three header columns.
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no versions of this plan.")
                        {
                            ColumnSpan = 3
                        }
                    )
                );
            }

            // The numeric options match the default of 25 from the Count parsing above, and "all"
            // is the value that switches the fetch to int.MaxValue.
            var countList = new Select(
                from n in new[] { 25, 50, 100, 250, 500 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            var filter = new SimpleFilter(table)
            {
                { "Count", countList }
            };

            this.HeadContent.Add(filter);

            object banner;
            if (plan.Application_Id != null)
            {
                // Deployment plans link back to PlanOverviewPage, and other plan types link to the
                // application's template plans list.
                var plansUrl = plan.PlanType_Code == PlanTypes.Deployment
                    ? PlanOverviewPage.BuildUrl(plan.Application_Id.Value)
                    : ApplicationTemplatePlansOverviewPage.BuildUrl(plan.Application_Id.Value);

                // The same countList instance given to the filter is placed in the banner, so the
                // visible Count control is the one the filter reads.
                banner = new ApplicationNavigationBanner(plan.Application_Id.Value, plan.Plan_Name + " Versions", new BannerSection("Count:", countList))
                {
                    { "Plans", plansUrl }
                };
            }
            else
            {
                banner = new Banner(
                    new BannerSection(new H1(plan.Plan_Name + " Versions")),
                    new BannerSection("Count:", countList)
                );
            }

            this.MainContent.Add(banner, new ContentContainer(table));
        }
    }
}
