/*
 * Renders the details page for one build execution, using the executionId query value as the key
 * to one stored-procedure call that returns three tables: the execution, its plans and their
 * actions. InitializeHttpArguments loads that data set and keeps its first execution row. PreInit
 * reads that row to send executions still running to the live view. Load builds an overview table,
 * per-plan action tables with timing footers, a grand total row and a recipe picker. The static
 * CancelExecution handler, reached through the page's cancel button, checks permission and status
 * again before it cancels and redirects back.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls.ButtonLinks;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using ExecutionStatus = Privobex.BuildMaster.Data.Domains.ExecutionStatusName;
using ExecutionInProgressPage = Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionInProgressPage;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Executions
{
    [Tag("executions")]
    public class ExecutionDetails : HereticalPageBase
    {
        /// <summary>
        /// Holds the tables BuildExecutions_Extended, BuildExecution_Plans_Extended and
        /// BuildExecution_PlanActions_Extended. Load reads the plan and action tables from here
        /// rather than querying again.
        /// </summary>
        private DataSet executionSet;
        /// <summary>
        /// First row of BuildExecutions_Extended. Every property below that reads a column depends
        /// on it, so none of them may be used before InitializeHttpArguments has run.
        /// </summary>
        private DataRow executionRow;

        protected Breadcrumb ctlBreadcrumb;
        protected BuildMasterStyledTable tblOverview;
        protected BuildMasterStyledTable tblActions;
        protected HtmlGenericControl ctlRecipes;

        private int ExecutionId
        {
            // int.Parse throws if executionId is missing or not a whole number, so a bad link
            // fails here rather than loading an unrelated execution.
            get { return int.Parse(this.Context.Request.QueryString["executionId"]); }
        }

        private string ReleaseNumber
        {
            get { return (string)executionRow["Release_Number"]; }
        }

        private string BuildNumber
        {
            get { return (string)executionRow["Build_Number"]; }
        }

        protected override int EnvironmentId
        {
            get { return (int)executionRow["Environment_Id"]; }
        }

        public ExecutionDetails()
        {
            this.PreInit += new EventHandler(ExecutionDetails_PreInit);
            this.Load += new EventHandler(ExecutionDetails_Load);
        }

        protected internal override void InitializeHttpArguments()
        {
            // The three names label, in order, the result sets returned by the procedure, and the
            // rest of the page looks the tables up by these names.
            executionSet = StoredProcs.Builds_GetExecutionExtended(this.ExecutionId).ExecuteDataSet("BuildExecutions_Extended", "BuildExecution_Plans_Extended", "BuildExecution_PlanActions_Extended");

            // An unknown id gives zero rows; throwing here stops the later column reads from
            // failing with less clear errors.
            if (executionSet.Tables["BuildExecutions_Extended"].Rows.Count > 0)
                executionRow = executionSet.Tables["BuildExecutions_Extended"].Rows[0];
            else
                throw new InvalidOperationException("Invalid execution ID");

            // The base call comes after executionRow is set, so any base logic that reads the
            // overridden EnvironmentId can find the row.
            base.InitializeHttpArguments();
        }

        private void ExecutionDetails_PreInit(object sender, EventArgs e)
        {
            // forward user to "in progress" view if the execution has not yet completed
            if(executionRow["ExecutionStatus_Name"].Equals(ExecutionStatus.Executing) && (YN.Yes != Request.QueryString["noAutoRedirect"]))
            {
                // Adding noAutoRedirect=Y to the query string keeps the user on this static view
                // even while the execution is still running.
                Response.Redirect(ExecutionInProgressPage.BuildUrl(this.ExecutionId));
            }
        }

        private void ExecutionDetails_Load(object sender, EventArgs e)
        {
            bool swapColumns = WebConfig.SwapExecutionDetailsColumns;

            this.Title = string.Format("{0} {1} Build {2}, {3:d} Execution",
                executionRow["Application_Name"],
                executionRow["Release_Name"],
                executionRow["Build_Number"],
                WUtil.FormatUtcDateTime((DateTime)executionRow["ExecutionStart_Date"], DateTimeFormat.DateOnly));

            string status = (string)executionRow["ExecutionStatus_Name"];
            // The warning flag only changes the label of a succeeded execution; this combined
            // label is then matched literally when the status image is chosen.
            if(status.Equals(ExecutionStatus.Succeeded) && executionRow["WarningLogEntry_Indicator"].Equals(YN.Yes))
                status = "Succeeded (with warnings)";

            // Each AddRow starts a new two-cell row, and the chained AddCell calls fill the label
            // and value cells of the row just added.
            tblOverview.AddRow()
                .AddCell(new LiteralControl("Environment"))
                .AddCell(new HtmlEncodedLiteral((string)executionRow["Environment_Name"]))
                .AddRow()
                .AddCell(new LiteralControl("Created by"))
                .AddCell(new LiteralControl(string.Format("{0} on {1}",
                    WUtil.HtmlEncode(executionRow["CreatedBy_User_Name"]),
                    WUtil.FormatUtcDateTime((DateTime)executionRow["CreatedOn_Date"], DateTimeFormat.DateOnly))))
                .AddRow()
                .AddCell(new LiteralControl("Execution Started"))
                .AddCell(new LiteralControl(WUtil.FormatUtcDateTime((DateTime)executionRow["ExecutionStart_Date"], DateTimeFormat.DateOnly)))
                .AddRow()
                .AddCell(new LiteralControl("Execution Ended"))
                .AddCell(new LiteralControl(System.Convert.IsDBNull(executionRow["ExecutionEnded_Date"]) ? "<i>N/A</i>" : (WUtil.FormatUtcDateTime((DateTime)executionRow["ExecutionEnded_Date"], DateTimeFormat.DateOnly))))
                .AddRow()
                .AddCell(new LiteralControl("Execution Status"))
                .AddCell(
                    new StatusImg { Status = Util.Decode<StatusType, string>(status, ExecutionStatus.Canceled, StatusType.Failed, ExecutionStatus.Executing, StatusType.Loading, ExecutionStatus.Failed, StatusType.Failed, ExecutionStatus.Pending, StatusType.Pending, ExecutionStatus.Succeeded, StatusType.Success, "Succeeded (with warnings)", StatusType.Warning, StatusType.NotApplicable) },
                    new LiteralControl("&nbsp;" + status));

            // Collects one line per test group: a pass or fail image, a link to that group's
            // results, and a passed-of-total count.
            PlaceHolder testResultGroups = new PlaceHolder();
            bool start = false;
            foreach (DataRow row in StoredProcs.BuildTestResults_GetTestGroupResults(this.ExecutionId).ExecuteDataTable().Rows)
            {
                // The start flag puts a line break between groups but not before the first one.
                if (start) testResultGroups.Add("<br />");
                testResultGroups.Add(
                    new StatusImg { Status = object.Equals(row["Total_Tests"],row["Passed_Tests"]) ? StatusType.Success : StatusType.Failed },
                    new LiteralControl(" "),
                    new SecuredLink()
                    {
                        NavigateUrl = "../Executions/TestResults.aspx?executionId=" + row["Execution_Id"] + "&groupName=" + HttpUtility.UrlEncode(row["Group_Name"].ToString()),
                        Text = row["Group_Name"].ToString()
                    },
                    new HtmlEncodedLiteral(string.Format(" ({0} of {1} tests passed)", row["Passed_Tests"], row["Total_Tests"])));
                start = true;
            }
            if (testResultGroups.Controls.Count == 0)
                testResultGroups.Add("<em>No tests were run for this execution</em>");
            tblOverview.AddRow()
                .AddCell("Unit Test Results")
                .AddCell(testResultGroups);

            // Cancel and live-view buttons are offered only while the execution is Executing or
            // Pending.
            if (executionRow["ExecutionStatus_Name"].Equals(ExecutionStatus.Executing) || executionRow["ExecutionStatus_Name"].Equals(ExecutionStatus.Pending))
            {
                tblOverview.AddRow().AddCell(
                    new ActionButtonContainer(
                        new ButtonLink()
                        {
                            Href = DelegateHandler.Create(CancelExecution) + "?executionId=" + this.ExecutionId + "&returnUrl=" + HttpUtility.UrlEncode(this.Request.RawUrl),
                            InnerText = "Cancel Execution",
                            Visible = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Executions_Execute, ((int)executionRow["Environment_Id"]))
                        },
                        new ButtonLink()
                        {
                            Href = ExecutionInProgressPage.BuildUrl(this.ExecutionId),
                            InnerText = "Switch to Live View",
                            Class = "buttonMinor"
                        })
                    );
                // The button row has one cell, so spanning two columns makes it as wide as the
                // label and value rows above it.
                tblOverview.LastCell.ColumnSpan = 2;
            }


            foreach (DataRow executionPlanRow in executionSet.Tables["BuildExecution_Plans_Extended"].Rows)
            {
                // The plan's success flag sets both the header image and the footer image of that
                // plan's group.
                bool planActionsWereSuccessful = executionPlanRow["AllPlanActions_Succeeded_Indicator"].Equals(YN.Yes);
                double totalTime = 0;//seconds

                tblActions.AddHeaderRow()
                    .AddHeaderCell(
                        new StatusImg { Status = planActionsWereSuccessful ? StatusType.Success : StatusType.Failed, Alt = planActionsWereSuccessful ? "Succeeded" : "Failed", Style = "float: right" },
                        new LiteralControl("&nbsp;" + HttpUtility.HtmlEncode(Util.CoalesceStr(executionPlanRow["ActionGroup_Name"], executionPlanRow["Deployable_Name"], "(Unnamed Plan)"))));

                // DataTable.Select with a filter such as "Execution_Id = 5 AND
                // Original_PlanActionGroup_Id = 12" picks only this plan's actions out of the
                // shared actions table.
                foreach (DataRow r in executionSet.Tables["BuildExecution_PlanActions_Extended"].Select(string.Format("{0} = {1} AND {2} = {3}", 
                    "Execution_Id", this.ExecutionId,
                    "Original_PlanActionGroup_Id", executionPlanRow["Original_PlanActionGroup_Id"])))
                {

                    string actionStatus = (string)r["ExecutionStatus_Name"];
                    if (actionStatus.Equals(ExecutionStatus.Succeeded) && r["WarningLogEntry_Indicator"].Equals(YN.Yes))
                        actionStatus = "Succeeded (with warnings)";

                    var started = (DateTime)r["ExecutionStarted_Date"];
                    DateTime? ended = null;
                    // Receives the action's duration from GetFormattedTime. An action still
                    // running keeps 0 and adds nothing to the plan total.
                    double seconds = 0;
                    if (!r["ExecutionEnded_Date"].Equals(DBNull.Value))
                        ended = (DateTime)r["ExecutionEnded_Date"];
                    // The sequence number and description are HTML-encoded. The server name is
                    // also encoded and shown in italics inside parentheses after them.
                    var description = new LiteralControl(HttpUtility.HtmlEncode(string.Format("{0}: {1}", r["Original_Action_Sequence"], r["ExecutionAction_Description"], Util.ConcatNE(" (", r["Original_Server_Name"], ")"))) + Util.ConcatNE(" (<em>", HttpUtility.HtmlEncode(Util.CoalesceStr(r["Original_Server_Name"])), "</em>)"));
                    var time = new LiteralControl(this.GetFormattedTime(started, ended, out seconds));
                    var links = new Control();

                    links.Controls.Add( new PopupHyperlink { NavigateUrl = "ViewLog.aspx?executionId=" + r["Execution_Id"] + "&buildExecutionPlanActionId=" + r["BuildExecution_PlanAction_Id"], Text = "[log]" });
                    links.Controls.Add(new LiteralControl(" "));
                    // The tests link is shown only when the action has test results, and it is
                    // also limited to users holding TestResults_View.
                    links.Controls.Add( new SecuredLink {NavigateUrl="TestResults.aspx?executionId=" + this.ExecutionId + "&originalPlanId=" + r["Original_PlanActionGroup_Id"] + "&originalActionSequence=" + r["Original_Action_Sequence"] , Text="[tests]", Tasks= new SecuredTask[]{SecuredTask.TestResults_View}, Visible=r["HasTestResults_Indicator"].Equals(YN.Yes)});

                    // Every action row has four cells: status, description or links, time, then
                    // links or description. The config switch swaps the outer two along with their
                    // widths of 740 and 75.
                    tblActions.AddRow()
                        .AddCell(new StatusImg
                        {
                            Status = actionStatus.Equals(ExecutionStatus.Canceled) ? StatusType.Failed
                                : actionStatus.Equals(ExecutionStatus.Executing) ? StatusType.Loading
                                : actionStatus.Equals(ExecutionStatus.Failed) ? StatusType.Failed
                                : actionStatus.Equals(ExecutionStatus.Pending) ? StatusType.Pending
                                : actionStatus.Equals("Succeeded (with warnings)") ? StatusType.Warning
                                : actionStatus.Equals(ExecutionStatus.Succeeded) ? StatusType.Success
                                : StatusType.NotApplicable,
                            Alt = actionStatus
                        })
                        .AddCell(swapColumns ? links : new Div(description) { Class = "action-description-wrapper" }).WidthLastCell(swapColumns ? 75 : 740)
                        .AddCell(swapColumns ? time : time)
                        .AddCell(swapColumns ? new Div(description) { Class = "action-description-wrapper" } : links).WidthLastCell(swapColumns?740:75);

                    // With action times of 30 and 95.5 seconds the plan footer gets 125.5, which
                    // formats as 2min 5.50s.
                    totalTime += seconds;
                }

                // Each plan's footer repeats its pass or fail image and adds the summed time and a
                // log link for the whole plan.
                var footer = tblActions.AddFooterRow()
                    .AddCell(new StatusImg { Status = planActionsWereSuccessful ? StatusType.Success : StatusType.Failed, Alt = planActionsWereSuccessful ? "Succeeded" : "Failed" });
                footer.AddCell(new LiteralControl("ALL"))
                    .AddCell(new LiteralControl(this.GetFormattedTime(totalTime)))
                    .AddCell(new PopupHyperlink { NavigateUrl = "ViewLog.aspx?executionId=" + this.ExecutionId + "&planId=" + executionPlanRow["Original_PlanActionGroup_Id"], Text = "[log]" });
                  
            }


            // add a summary row
            DateTime ex_start = (DateTime)executionRow["ExecutionStart_Date"];
            // The grand total uses the execution's own start and end dates rather than the sum of
            // action times, so time between actions is counted too.
            DateTime? ex_end = null;
            if (!executionRow["ExecutionEnded_Date"].Equals(DBNull.Value))
                ex_end = (DateTime)executionRow["ExecutionEnded_Date"];


            // The TOTAL row has only three cells; the final column-span fix after this loop widens
            // its first cell to fill the table's four columns.
            tblActions.AddFooterRow()
                .AddCell(new LiteralControl("TOTAL"))
                .AddCell(new LiteralControl(this.GetFormattedTime(ex_start, ex_end)))
                .AddCell(new PopupHyperlink { NavigateUrl = "ViewLog.aspx?executionId=" + this.ExecutionId, Text = "[complete log]" });

            // Headers were added with one cell each, so here every header cell is set to span all
            // four columns. Both plan footers and the total row get the footer CSS class.
            foreach (TableRow tr in tblActions.Rows)
            {
                foreach (Control c in tr.Controls)
                {
                    if (c is TableHeaderCell)
                    {
                        TableHeaderCell th = (TableHeaderCell)c;
                        th.ColumnSpan = 4;
                        th.HorizontalAlign = HorizontalAlign.Left;
                    }
                }
                if( tr is TableFooterRow )
                {
                    tr.CssClass = "footerRow";
                }
            }
            // The last row is always the TOTAL row added above, since nothing is added to the
            // table after it.
            tblActions.Rows[tblActions.Rows.Count - 1].Cells[0].ColumnSpan = 2;

            this.ctlBreadcrumb.AddExecutionLinks(this.ExecutionId);

            this.ctlRecipes.Controls.Add(
                new RecipePickerButton(BuildMaster.Extensibility.Recipes.RecipeScopes.Execution)
                {
                    RecipePropertyInfo = new RecipePropertyInfo
                    {
                        ExecutionId = this.ExecutionId,
                        BuildNumber = Util.Int.ParseN(this.BuildNumber),
                        ReleaseNumber = this.ReleaseNumber,
                        ApplicationId = this.ApplicationId
                    }
                }
            );
        }

        /// <summary>
        /// Runs as a separate HTTP handler outside the page life cycle, so it loads the execution
        /// row again instead of using the page's fields.
        /// </summary>
        private static void CancelExecution(HttpContext ctx)
        {
            var executionRow = StoredProcs.Builds_GetExecution(int.Parse(ctx.Request.QueryString["executionId"])).ExecuteDataRow();
            // Authorization is checked against the execution's own environment, taken from the row
            // rather than from the request.
            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Executions_Execute, (int)executionRow["Environment_Id"]))
                throw new SecurityException();
            // Only Executing or Pending executions can be cancelled; any other status throws and
            // names the current status in the message.
            if (!(executionRow["ExecutionStatus_Name"].Equals(ExecutionStatus.Executing) || executionRow["ExecutionStatus_Name"].Equals(ExecutionStatus.Pending)))
                throw new InvalidOperationException("Cannot cancel build execution when execution status is \"" + (string)executionRow["ExecutionStatus_Name"] + "\"");

            StoredProcs.Executions_CancelExecution((int)executionRow["Execution_Id"]).ExecuteNonQuery();
            string returnUrl = ctx.Request.QueryString["returnUrl"];
            // A returnUrl that is not a local path is replaced by the application root, so the
            // redirect always stays on this site.
            ctx.Response.Redirect(IsLocalUrl(returnUrl) ? returnUrl : ctx.Request.ApplicationPath);
        }

        /// <summary>
        /// Accepts only paths that begin with a single slash, such as "/Applications/x". It rejects
        /// "//host" and "/\host", which browsers read as other hosts, and any string that contains
        /// control characters.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url[0] != '/')
                return false;
            if (url.Length > 1 && (url[1] == '/' || url[1] == '\\'))
                return false;
            return !url.Any(c => char.IsControl(c));
        }

        /// <summary>
        /// Convenience overload for callers that need only the text and not the computed seconds.
        /// </summary>
        protected string GetFormattedTime(DateTime start, DateTime? end)
        {
            double s = 0;
            return GetFormattedTime(start, end, out s);
        }

        protected string GetFormattedTime(DateTime start, DateTime? end, out double seconds)
        {
            seconds = 0;
            // A missing end date gives N/A and leaves seconds at 0.
            if (!end.HasValue) return "<i>N/A</i>";
            // Dividing TotalMilliseconds by 1000 keeps fractions of a second; for example 2500 ms
            // gives 2.5.
            seconds = (end.Value - start).TotalMilliseconds / 1000;
            return GetFormattedTime(seconds);
        }

        protected string GetFormattedTime(double seconds)
        {
            // Exactly zero seconds counts as no time and shows N/A. This covers an action that
            // ended at its start time as well as a plan whose actions have not finished.
            if (seconds == 0) return "<i>N/A</i>";
            // Whole minutes come from flooring, and the remainder keeps two decimal places. For
            // example 125.5 seconds gives 2min, then 5.50s, joined by a non-breaking space.
            return string.Format("{0:0}min&nbsp;{1:0.00}s", Math.Floor(seconds / 60), seconds % 60);
        }

        protected override SecuredTask[] TasksPerformed
        {
            // The secured task this page reports that it performs: viewing execution details.
            get { return new SecuredTask[] { SecuredTask.Executions_ViewDetails }; }
        }
    }
}
