/*
 * Renders the unit test results of one execution: a summary table plus one titled table per test
 * group, narrowed by the GroupName and Status query arguments. The execution row is loaded through
 * a single Lazy field. CreateChildControls, ApplicationId and the explicit EnvironmentId
 * implementation all read it, so the database is queried once, on first access.
 * CreateChildControls fetches the results, groups them by group name, and builds the selects, the
 * summary and the per-group tables. The nested TestResults control writes the pass/fail tally into
 * the summary. Each test row links to its log and to TestHistoryPage for that test.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [CanonicalUrl(Url)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Application_ConfigureExecutions)]
    internal sealed class TestResultsPage : BuildMasterSimplePage, ISecuredByApplication, ISecuredByEnvironment
    {
        private const string Url = "/executions/test-results";
        /// <summary>
        /// Lazy because the constructor runs before ExecutionId is filled from the query string;
        /// the lambda reads ExecutionId only on first Value access.
        /// </summary>
        private readonly Lazy<PipelineStageTargetExecutions_Extended> buildExecution;

        public TestResultsPage()
        {
            this.buildExecution = new Lazy<PipelineStageTargetExecutions_Extended>(() => DB.Builds_GetPipelineStageTargetExecution(this.ExecutionId));
        }

        [QueryStringArgument]
        public int ExecutionId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string GroupName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }

        /// <summary>
        /// Reading this triggers the execution load; it also supplies the application id for the
        /// banner and the history links.
        /// </summary>
        public int? ApplicationId => this.buildExecution.Value.Application_Id;
        /// <summary>
        /// Explicit implementation, so the environment id is reachable only through
        /// ISecuredByEnvironment.
        /// </summary>
        int? ISecuredByEnvironment.EnvironmentId => this.buildExecution.Value.Environment_Id;

        /// <summary>
        /// Only ExecutionId and GroupName are written to the URL; Status is never set by this
        /// method.
        /// </summary>
        public static string BuildUrl(int executionId, string groupName = null, int? originalPlanId = null, int? originalActionSequence = null)
        {
            return HttpArgumentProvider.BuildUrl<TestResultsPage>(Arg("ExecutionId", executionId), Arg("GroupName", groupName));
        }

        protected override void CreateChildControls()
        {
            var execution = this.buildExecution.Value;
            this.Title = $"{execution.Application_Name} {execution.Release_Name} Build {execution.Build_Number} Test Results";

            // GroupName is passed to the query, so when a group is chosen testResults may already
            // hold only that group.
            var testResults = DB.BuildTestResults_GetTestResults(this.ExecutionId, this.GroupName);

            var statusSelect = new Select(
                new Option("any", ""),
                from c in Data.Domains.TestStatusCodes.GetValues()
                select new Option(Data.Domains.TestStatusCodes.GetName(c).ToLower(), c)
            );

            // Null group names become "", so ungrouped results form one group, which sorts first.
            // AllPassed is true only when every result in the group has the Passed code. The query
            // is deferred, so the Where added below still applies when the loop enumerates it.
            var enabledGroups = from result in testResults
                                group result by result.Group_Name ?? string.Empty into t
                                orderby t.Key
                                select new { GroupName = t.Key, Tests = t.AsEnumerable(), AllPassed = t.All(r => r.TestStatus_Code == Data.Domains.TestStatusCodes.Passed) };

            // Built from the sequence before the GroupName filter, so it lists every group in the
            // results. An ungrouped entry shows "(ungrouped)" and has the value "".
            var groupSelect = new Select(
                new Option("any", ""),
                from g in enabledGroups
                select new Option(AH.CoalesceString(g.GroupName, "(ungrouped)"), g.GroupName)
            );

            // The key comparison uses string.Equals, which is case-sensitive.
            if (this.GroupName != null)
                enabledGroups = enabledGroups.Where(result => result.GroupName.Equals(this.GroupName));

            // Start and completion times are the earliest TestStarted_Date and latest
            // TestEnded_Date over all fetched results, whatever the Status filter.
            var testResultDetails = new StyledTable(
                new StyledTableRow(new B("Environment"), AH.CoalesceString(execution.Environment_Name, "N/A")),
                new StyledTableRow(new B("Test Group"), AH.CoalesceString(this.GroupName, "All Groups")),
                new StyledTableRow(new B("Test Results"), new StyledTableCell(new TestResults(testResults))),
                new StyledTableRow(new B("Tests Started"), WUtil.FormatUtcDateTime(testResults.Min(t => t.TestStarted_Date))),
                new StyledTableRow(new B("Tests Completed"), WUtil.FormatUtcDateTime(testResults.Max(t => t.TestEnded_Date)))
             );

            var divResults = new Div { ID = "ctlTestResults" };
            foreach (var group in enabledGroups)
            {
                // The table is added to its container before any rows; because the same object is
                // filled in the loop below, rows added later still render.
                var groupTable = new StyledTable();

                // The heading icon reflects AllPassed over the whole group, even when the Status
                // filter hides some rows.
                divResults.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            group.GroupName,
                            new InfoBlock(" ")
                            {
                                BlockType = group.AllPassed ? InfoBlockType.Success : InfoBlockType.Error,
                                Solid = false,
                                Style = "background-size: 16px;padding: 10px 14px;"
                            }
                        ),
                        groupTable
                     ));

                foreach (var test in group.Tests)
                {
                    // A null Status shows every test; otherwise only tests whose code equals
                    // Status exactly are added.
                    if (this.Status == null || test.TestStatus_Code.Equals(this.Status))
                    {
                        // Milliseconds are converted to ticks, e.g. 1,500 ms × 10,000 = 15,000,000
                        // ticks, or 1.5 s. The history link uses this execution's application id,
                        // not the row's.
                        groupTable.Rows.Add(
                            new StyledTableRow(
                                    new InfoBlock(test.Test_Sequence + ": " + test.Test_Name)
                                    {
                                        Solid = false,
                                        BlockType = test.TestStatus_Code == Data.Domains.TestStatusCodes.Passed
                                                        ? InfoBlockType.Success
                                                        : (test.TestStatus_Code == Data.Domains.TestStatusCodes.Failed
                                                            ? InfoBlockType.Error
                                                            : InfoBlockType.None)
                                    },
                                    GetFormattedTime(test.TestStarted_Date.GetValueOrDefault().ToLocalTime(), new TimeSpan(test.TestDuration_Milliseconds * TimeSpan.TicksPerMillisecond)),
                                    new ActionButtonContainer(
                                        new PopupHyperlink { InnerText = "log", Href = ViewTestLogPage.BuildUrl(test.Execution_Id, test.Group_Name, test.Test_Sequence) },
                                        " | ",
                                        new A("history") { Href = TestHistoryPage.BuildUrl(this.ApplicationId.Value, test.Test_Name, this.ExecutionId, test.Group_Name) }
                                    )
                                )
                        );
                    }
                }
                // A new StyledTable holds no rows before any tests are added, so a count of zero
                // means no test rows were added; the placeholder spans the three data
                // columns.
                if (groupTable.Rows.Count == 0)
                    groupTable.Rows.Add(new StyledTableRow(new StyledTableCell("No unit tests to display.") { ColumnSpan = 3 }));
            }

            var filter = new SimpleFilter(divResults)
            {
                { "Status", statusSelect },
                { "GroupName", groupSelect }
            };

            this.HeadContent.Add(filter);

            this.MainContent.Add(
                    new ApplicationNavigationBanner(this.ApplicationId.Value, "Unit Test Results", execution, new BannerSection("Group:", groupSelect), new BannerSection("Test status:", statusSelect)),
                    new ContentContainer(
                        new TitledContainer("Unit Test Details", testResultDetails),
                        divResults
                    )
                );
        }

        /// <summary>
        /// Only the duration shapes the text. For example, 125,500 ms gives 125.5 s, then
        /// Math.Floor(125.5 / 60) = 2 and 125.5 % 60 = 5.5, so the result is "2min 5.50s".
        /// </summary>
        private static string GetFormattedTime(DateTime start, TimeSpan duration)
        {
            double seconds = duration.TotalMilliseconds / 1000;
            return $"{Math.Floor(seconds / 60):0}min {seconds % 60:0.00}s";
        }

        private sealed class TestResults : Div
        {
            /// <summary>
            /// Adds nothing for an empty list. Tests whose status is neither passed nor failed
            /// count only toward the total: 8 passed, 0 failed and 2 other of 10 shows Success with
            /// "80% passing".
            /// </summary>
            public TestResults(System.Collections.Generic.IList<Data.Tables.BuildTestResults_Extended> testResults)
            {
                if (testResults.Count > 0)
                {
                    var passed = testResults.Where(t => t.TestStatus_Code == Data.Domains.TestStatusCodes.Passed).Count();
                    var failed = testResults.Where(t => t.TestStatus_Code == Data.Domains.TestStatusCodes.Failed).Count();
                    // True when no test failed, and then the block below is styled Success; any
                    // failure gives Error.
                    var hasError = failed == 0;
                    // The decimal cast avoids integer division, which would give 0 for any partial
                    // pass. For example, 2 of 3 gives 66.666…, shown by the "0.##" format as
                    // 66.67.
                    var pct = 100 * ((decimal)passed / testResults.Count);

                    this.Controls.Add(new InfoBlock(new Span($" {failed} failed | {passed} passed | {testResults.Count} total | {pct:0.##}% passing"))
                    {
                        BlockType = hasError ? InfoBlockType.Success : InfoBlockType.Error,
                        Solid = false
                    });
                }
            }
        }
    }
}
