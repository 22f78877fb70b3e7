/*
 * Renders the history of one named test across executions as a table, with filters for row count,
 * application, test group and status taken from the query string. CreateChildControls loads the
 * execution named by ExecutionId only to build the banner links. It builds four select controls
 * and passes the query values to GetHistoryTable. That method fetches the history rows and keeps
 * only those whose application the user may configure executions for.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [ApplicationCanonicalUrl(Url)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Application_ConfigureExecutions)]
    internal sealed class TestHistoryPage : ApplicationPageBase
    {
        private const string Url = "/executions/test-history";

        /// <summary>
        /// Only TestName, GroupName and ExecutionId go into the link, so StatusCode, Count and
        /// ApplicationIdFilter start unset and the page uses its defaults.
        /// </summary>
        public static string BuildUrl(int applicationId, string testName, int executionId, string groupName = null)
        {
            return BuildBaseUrl<TestHistoryPage>(applicationId, Arg("TestName", testName), Arg("GroupName", groupName), Arg("ExecutionId", executionId));
        }

        [QueryStringArgument]
        public string TestName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string GroupName { get; set; }
        [QueryStringArgument]
        public int ExecutionId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string StatusCode { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationIdFilter { get; set; }

        protected override void CreateChildControls()
        {
            this.Title = $"{this.TestName} Test History";

            // Supplies the release, build and date shown as links in the banner; the history table
            // does not use it.
            var execution = DB.Builds_GetPipelineStageTargetExecution(this.ExecutionId);

            // Each option's text is also its value, so the Count argument arrives as "25" through
            // "1000" or "all".
            var countSelect = new Select(
                from n in new[] { 25, 50, 100, 250, 500, 1000 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            // The empty value on "any" leaves ApplicationIdFilter unset; the other entries are
            // applications from GetApplications(false) where the user may configure executions.
            var appSelect = new Select(
                new Option("any", ""),
                from a in ApplicationCache.GetApplications(false)
                where WebUserContext.CanPerformTask(BuildMasterSecuredTask.Application_ConfigureExecutions, applicationId: a.Application_Id)
                select new Option(a.Application_Name, a.Application_Id.ToString())
            );
            var statusSelect = new Select(
                new Option("any", ""),
                from c in Data.Domains.TestStatusCodes.GetValues()
                select new Option(Data.Domains.TestStatusCodes.GetName(c).ToLower(), c)
            );
            // Lists every test group in the database, not only the groups this test ran in.
            var groupSelect = new Select(
                new Option("any", ""),
                from g in DB.BuildTestResults_GetAllGroups()
                select new Option(g.Group_Name)
            );

            var table = GetHistoryTable(this.TestName, this.GroupName, this.ApplicationIdFilter, this.StatusCode, this.Count);

            // Each key is the name of one of this page's query-string properties, pairing a select
            // with the argument it sets.
            var filter = new SimpleFilter(table)
            {
                { "Count", countSelect },
                { "ApplicationIdFilter", appSelect },
                { "GroupName", groupSelect },
                { "StatusCode", statusSelect }
            };
            this.HeadContent.Add(filter);

            // The release link is passed as a lambda with Release_Id.HasValue as its third value,
            // so Release_Id.Value is not read while the list is built.
            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId,
                    this.Title,
                    new BannerSection("Count:", countSelect),
                    new BannerSection("Application:", appSelect),
                    new BannerSection("Group:", groupSelect),
                    new BannerSection("Status:", statusSelect))
                {
                    { "Release " + execution.Release_Name, () => Privobex.BuildMaster.Web.WebApplication.Pages.Releases.ReleaseOverviewPage.BuildUrl(execution.Application_Id, execution.Release_Id.Value), execution.Release_Id.HasValue },
                    { "Build " + execution.Build_Number, Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.BuildOverviewPage.BuildUrl(execution) },
                    { WUtil.FormatUtcDateTime(execution.CreatedOn_Date, DateTimeFormat.Short), Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionDetailsPage.BuildUrl(execution.Execution_Id) },
                    { "Unit Test Results", TestResultsPage.BuildUrl(this.ExecutionId, this.GroupName) }
                },
                new ContentContainer(table)
            );
        }

        private static StyledTable GetHistoryTable(string testName, string groupName, int? applicationId, string statusCode, string count)
        {
            // Only results of applications (inactive ones too) whose executions the user may
            // configure are listed.
            var allowedApps = ApplicationCache.GetApplications(true)
                .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.Application_ConfigureExecutions, applicationId: a.Application_Id))
                .Select(a => a.Application_Name)
                .ToList();
            // "all" passes a null limit; any other count passes its parsed value, or 25 when the
            // parse gives null, so "100" asks for 100 rows. Permissions are applied after the
            // limit, so the table can show fewer rows than the count.
            var results = DB.BuildTestResults_GetTestHistory(testName, groupName, applicationId, statusCode, count == "all" ? default(int?) : (AH.ParseInt(count) ?? 25))
                .Where(r => allowedApps.Contains(r.Application_Name))
                .ToList();
            // The empty-result row below spans these four header columns.
            var table = new StyledTable(new StyledTableHeaderRow("Application", "Test Group", "Date", "Result")) { ID = "tblHistory" };
            foreach (var r in results)
            {
                // The date links to the results page of that row's execution. The result block is
                // styled by a case-insensitive match on the status code: passed and failed get
                // their own styles and any other code gets none.
                table.Rows.Add(
                    new StyledTableRow(
                        r.Application_Name,
                        r.Group_Name ?? string.Empty,
                        new A(WUtil.FormatUtcDateTime(r.TestStarted_Date, DateTimeFormat.Short)) { Href = TestResultsPage.BuildUrl(r.Execution_Id) },
                        new StyledTableCell(new InfoBlock(Data.Domains.TestStatusCodes.GetName(r.TestStatus_Code)) { BlockType = AH.Switch<string, InfoBlockType>(r.TestStatus_Code, StringComparer.OrdinalIgnoreCase).Case(Data.Domains.TestStatusCodes.Passed, InfoBlockType.Success).Case(Data.Domains.TestStatusCodes.Failed, InfoBlockType.Error).Default(InfoBlockType.None).End(), Solid = false })
                    )
                );
            }
            // ColumnSpan 4 makes the message cover all four columns.
            if (results.Count == 0)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("No tests match the selected filter criteria.") { ColumnSpan = 4 }));

            return table;
        }
    }
}
