/*
 * Shows the unit-test results of one build execution, either for every test group or for the group
 * named in the query string. On Load the execution row is fetched first, because the title,
 * release, build and environment values are read from it. An overview table then summarises the
 * whole result set: overall pass or fail and the earliest start and latest end times. Next, one
 * row per test is added to a second table, with a header row inserted whenever the group name
 * changes. A final pass widens those header cells to span the four data columns, and the
 * breadcrumb is added last.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Executions
{
    [Tag("unit-tests")]
    public class TestResults : HereticalPageBase
    {
        protected Breadcrumb ctlBreadcrumb;
        protected BuildMasterStyledTable tblOverview;
        protected BuildMasterStyledTable tblTestResults;

        /// <summary>
        /// int.Parse throws if executionId is missing or not a number.
        /// </summary>
        private int ExecutionId => int.Parse(Request.QueryString["executionId"]);

        private string GroupName => Request.QueryString["groupName"];

        /// <summary>
        /// Set only in TestResults_Load; ReleaseNumber and BuildNumber cast from this row, so they
        /// fail if read before Load runs.
        /// </summary>
        private DataRow buildExecutionRow;
        private string ReleaseNumber => (string)buildExecutionRow["Release_Number"];
        private string BuildNumber => (string)buildExecutionRow["Build_Number"];

        public TestResults()
        {
            this.Load += this.TestResults_Load;
        }

        private void TestResults_Load(object sender, EventArgs e)
        {
            // Must run first: the title below and the overview table both read from this row.
            this.buildExecutionRow = (StoredProcs.Builds_GetExecution(this.ExecutionId).ExecuteDataRow());

            this.Title = String.Format("{0} {1} Build {2} Test Results", ApplicationContext.ApplicationRow["Application_Name"], this.ReleaseNumber, this.BuildNumber);

            int? originalPlanId = null;
            var originalPlanIdTemp = 0;
            if (int.TryParse(this.Request.QueryString["originalPlanId"], out originalPlanIdTemp))
                originalPlanId = originalPlanIdTemp;

            int? originalActionSequence = null;
            var originalActionSequenceTemp = 0;
            if (int.TryParse(this.Request.QueryString["originalActionSequence"], out originalActionSequenceTemp))
                originalActionSequence = originalActionSequenceTemp;

            DataTable resultsData = StoredProcs.BuildTestResults_GetTestResults(this.ExecutionId, this.GroupName).ExecuteDataTable();

            // Counts rows whose status is anything other than Passed; zero such rows means all
            // passed, so an empty result set also shows as passed.
            bool passedAll = resultsData.Select(String.Format("{0} <> '{1}'", "TestStatus_Code", TestStatusCodes.Passed)).Length == 0;

            tblOverview.AddRow()
                .AddCell(new LiteralControl("Environment"))
                .AddCell(new HtmlEncodedLiteral((string)this.buildExecutionRow["Environment_Name"]))
                .AddRow()
                .AddCell(new LiteralControl("Test Group"))
                .AddCell(new HtmlEncodedLiteral(Privobex.BuildMaster.Util.CoalesceStr(GroupName, "All Groups")))
                .AddRow()
                .AddCell(new LiteralControl("Test Results"))
                .AddCell(new StatusImg { Status = passedAll ? StatusType.Success : StatusType.Failed, Alt = passedAll ? "Passed" : "Failed" }, new LiteralControl(passedAll ? " All tests passed" : " One or more tests failed"))
                .AddRow()
                .AddCell(new LiteralControl("Tests Started"))
                .AddCell(new LiteralControl((resultsData.Compute("MIN(TestStarted_Date)", null).ToString())))
                .AddRow()
                .AddCell(new LiteralControl("Tests Completed"))
                .AddCell(new LiteralControl(resultsData.Compute("MAX(TestEnded_Date)", null).ToString()));

            // Starting at null makes the first row always emit a group header; after that, a
            // header appears each time Group_Name differs from the previous row, so grouping
            // follows the row order the stored procedure returns.
            string currentGroupName = null;
            foreach (DataRow dr in resultsData.Rows)
            {
                if (!dr["Group_Name"].Equals(currentGroupName))
                {
                    // Single quotes are doubled so the name is a valid literal in the filter
                    // expression, e.g. it's becomes it''s.
                    var groupPassedAll = resultsData.Select(String.Format("{0} = '{1}' AND {2} <> '{3}'", "Group_Name", ((string)dr["Group_Name"]).Replace("'", "''"), "TestStatus_Code", TestStatusCodes.Passed)).Length == 0;
                    tblTestResults.AddHeaderRow()
                        .AddHeaderCell(new StatusImg { Status = groupPassedAll ? StatusType.Success : StatusType.Failed, Alt = groupPassedAll ? "Group tests passed" : "Group tests failed", Style = "float: right;" }, new HtmlEncodedLiteral((string)dr["Group_Name"]));
                }

                var passed = dr["TestStatus_Code"].Equals(TestStatusCodes.Passed);
                tblTestResults.AddRow()
                    .AddCell(new StatusImg { Status = passed ? StatusType.Success : StatusType.Failed, Alt = passed ? "Passed" : "Failed" })
                    .AddCell(new Privobex.Web.Controls.SimpleHtml.Div(
                            string.Format("{0}: {1}", dr["Test_Sequence"], dr["Test_Name"]))
                        {
                            Class = "action-description-wrapper"
                        })
                    .AddCell(new LiteralControl(this.GetFormattedTime((DateTime)dr["TestStarted_Date"], (DateTime)dr["TestEnded_Date"])))
                    .AddCell(new PopupHyperlink { NavigateUrl = ViewTestLogPage.BuildUrl(this.ExecutionId, (string)dr["Group_Name"], (int)dr["Test_Sequence"]), Text = "[log]" });

                // Remembered after the row is written so the next iteration can detect a group
                // change.
                currentGroupName = (string)dr["Group_Name"];
            }

            // Header rows hold one cell, so each header cell spans all four data columns (status,
            // name, time, log link) and is left-aligned.
            foreach (TableRow tr in tblTestResults.Rows)
            {
                foreach (Control c in tr.Controls)
                {
                    if (c is TableHeaderCell)
                    {
                        TableHeaderCell th = ((TableHeaderCell)c);
                        th.ColumnSpan = 4;
                        th.HorizontalAlign = HorizontalAlign.Left;
                    }
                }

                if (tr is TableFooterRow)
                    tr.CssClass = "footerRow";
            }

            // Execution links come first, then the non-linked final crumb for this page.
            this.ctlBreadcrumb.AddExecutionLinks(this.ExecutionId);
            this.ctlBreadcrumb.Add("Unit Test Results", null);
        }

        /// <summary>
        /// Elapsed seconds are split into whole minutes and the remainder: 125.5 s gives
        /// Floor(2.09)=2 and 125.5 % 60 = 5.5, producing 2min&amp;nbsp;5.50s.
        /// </summary>
        private string GetFormattedTime(DateTime start, DateTime end)
        {
            double diff = (end - start).TotalMilliseconds / 1000;
            // The &nbsp; keeps minutes and seconds on one line; the cell is a LiteralControl, so
            // the entity reaches the page unencoded.
            return String.Format("{0:0}min&nbsp;{1:0.00}s", Math.Floor(diff / 60), diff % 60);
        }

        /// <summary>
        /// Gets the tasks performed by this page.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            // This page declares ManageBuildState as the task it performs.
            get { return new SecuredTask[] { SecuredTask.ManageBuildState }; }
        }
    }
}
