using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    /// <summary>
    /// The application's unit test results: per execution and test group, how many tests passed.
    /// </summary>
    [ApplicationCanonicalUrl("/builds/unit-tests")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Build_ViewBuilds)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    internal sealed class BuildTestResultsPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<BuildTestResultsPage>(applicationId);

        protected override void CreateChildControls()
        {
            this.Title = $"{ApplicationCache.GetApplication(this.ApplicationId)?.Application_Name} Unit Test Results";

            var table = new StyledTable(new StyledTableHeaderRow("Execution", "Group", "Passed", "Total"));
            foreach (var result in DB.BuildTestResults_GetTestGroupResultsForApplication(this.ApplicationId, Row_Count: 100))
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new InfoBlock(new A(TestResultsPage.BuildUrl(result.Execution_Id, result.Group_Name), "#" + result.Execution_Id))
                            {
                                BlockType = result.Passed_Tests == result.Total_Tests ? InfoBlockType.Success : InfoBlockType.Error,
                                Solid = false
                            }
                        ),
                        AH.CoalesceString(result.Group_Name, "(ungrouped)"),
                        result.Passed_Tests.ToString(),
                        result.Total_Tests.ToString()
                    )
                );
            }

            // The header row counts as one row, so one row means no results.
            if (table.Rows.Count == 1)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no unit test results for this application.") { ColumnSpan = 4 }));

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, "Unit Tests"),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Builds", Pages.Builds.ListBuildsPage.BuildUrl(this.ApplicationId)),
                        new Tab("Triggers", ApplicationAutomaticBuildTriggersPage.BuildUrl(this.ApplicationId)),
                        new Tab("Deployments", ExecutionHistoryPage.BuildUrl(this.ApplicationId)),
                        new Tab("Unit Tests", BuildUrl(this.ApplicationId), true)
                    ),
                    table
                )
            );
        }
    }
}
