/*
 * Shows the live progress page for one release build's execution, using the action rows returned
 * by Plans_GetActionsInProgress for the application, release number and build number taken from
 * the query string. PreInit loads those rows so that the first row can drive EnvironmentId for the
 * rest of the page lifecycle. Load redirects to the Build page when no rows remain; otherwise it
 * sets the title, builds a timeline of Start, one item per action, and Complete, and fills the
 * Last/Current/Next labels. Load also stores executionId, which the cancel button's click handler
 * later uses.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Configuration;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    [Tag("executions")]
    public partial class ExecutionInProgress : HereticalPageBase
    {
        /// <summary>
        /// Returns the environment of the first in-progress action once PreInit has loaded one, and
        /// falls back to the base page's value when there is none.
        /// </summary>
        protected override int EnvironmentId
        {
            get
            {
                if (this.actionRow == null)
                {
                    return base.EnvironmentId;
                }
                else
                {
                    return (int)this.actionRow["Environment_Id"];
                }
            }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.ExecutePlan_ViewExecutionDetails };
            }
        }

        /// <summary>
        /// Holds BuildExecutionStatus_Name of the row most recently visited in Load's loops, and is
        /// read when deciding whether cancelling is allowed.
        /// </summary>
        protected string executionStatus = string.Empty;

        private int applicationId;
        private int executionId;
        private string releaseNumber;
        private string buildNumber;
        private DataTable actionsInProgress;
        private DataRow actionRow;

        public ExecutionInProgress()
        {
            this.PreInit += new EventHandler(this.ExecutionInProgress_PreInit);
            this.Load += new EventHandler(this.ExecutionInProgress_Load);
        }

        /// <summary>
        /// Runs before Load, so actionRow, and with it EnvironmentId, already reflects the
        /// execution during every later page stage; actionRow stays null when the query returns no
        /// rows.
        /// </summary>
        private void ExecutionInProgress_PreInit(object sender, EventArgs e)
        {
            this.applicationId = ApplicationContext.ApplicationId;
            this.releaseNumber = Request.QueryString["releaseNumber"];
            this.buildNumber = Request.QueryString["buildNumber"];
            this.actionsInProgress = (DataTable)StoredProcs.Plans_GetActionsInProgress(this.applicationId, this.releaseNumber, this.buildNumber).ExecuteDataTable();
            if (this.actionsInProgress.Rows.Count > 0)
            {
                this.actionRow = this.actionsInProgress.Rows[0];
            }
        }

        private void ExecutionInProgress_Load(object sender, EventArgs e)
        {
            CUtil.GetJQuery(this).IncludescrollTo = true;
            CUtil.GetJQuery(this).IncludeCluetip = true;

            // Response.Redirect with a single argument ends the request, so the block below only
            // runs when at least one action row exists.
            if (actionsInProgress.Rows.Count == 0)
            {
                //The execution we're tying to view must be complete, so redirect to the Build page
                DataTable dtExecutions = StoredProcs.Builds_GetExecutions(this.applicationId, releaseNumber, buildNumber, default(int?), default(int?)).ExecuteDataTable();
                int executionId = int.Parse(dtExecutions.Rows[dtExecutions.Rows.Count - 1]["Execution_Id"].ToString());
                Response.Redirect(WUtil.RoutedUrl<Builds.Build>(this.applicationId, string.Format("buildNumber={0}", this.buildNumber), string.Format("releaseNumber={0}", this.releaseNumber)));
            }
            if (this.actionsInProgress.Rows.Count > 0)
            {
                // The title comes from the first row's overall build execution status; Canceled
                // uses the same "failed" wording as Failed, and any unlisted status gets the
                // neutral wording.
                switch ((string)this.actionRow["BuildExecutionStatus_Name"])
                {
                    case "Executing":
                        this.Title = string.Format("Currently deploying {0} (build {1}) to {2}", this.actionRow["Release_Number"], this.actionRow["Build_Number"], this.actionRow["Environment_Name"]);
                        break;
                    case "Failed":
                    case "Canceled":
                        this.Title = string.Format("Build execution for {0} (build {1}) to {2} failed", this.actionRow["Release_Number"], this.actionRow["Build_Number"], this.actionRow["Environment_Name"]);
                        break;
                    case "Succeeded":
                        this.Title = string.Format("Successfully built {0} (build {1}) to {2}", this.actionRow["Release_Number"], this.actionRow["Build_Number"], this.actionRow["Environment_Name"]);
                        break;
                    default:
                        this.Title = string.Format("Execution status for {0} (build {1}) to {2}", this.actionRow["Release_Number"], this.actionRow["Build_Number"], this.actionRow["Environment_Name"]);
                        break;
                }
                // Allows 60 pixels for each action plus the Start and Complete items, capped at
                // 32767; for example, 5 actions give (5 + 2) * 60 = 420.
                this.ctlExecutionTimeline.Width = Math.Min((this.actionsInProgress.Rows.Count + 2) * 60, 32767);

                TimelineItem tiExecutionStart = new TimelineItem(new ClueTip() { ImageUrl = "~/Resources/Images/Icons/right-green.gif", Text = "Execution Start" }, "Execution Start") { DisplayOldStyleClueTip = true };
                tiExecutionStart.Height = 60; //Min-width and height not really supported in css
                this.ctlExecutionTimeline.Items.Add(tiExecutionStart);
                // Adds one timeline item per action, in row order; executionId and executionStatus
                // are overwritten on each pass, so after this loop they hold the last row's
                // values.
                for (int i = 0; i < this.actionsInProgress.Rows.Count; i++)
                {
                    DataRow dr = this.actionsInProgress.Rows[i];
                    executionId = (int)dr["Execution_Id"];
                    executionStatus = (string)dr["BuildExecutionStatus_Name"];
                    // Builds the link to the action's full log, adding serverId only when the row
                    // has a non-null Server_Id.
                    string queryStr = string.Format("ViewLog.aspx?executionId={0}&planId={1}&actionSequence={2}", dr["Execution_Id"], dr["Plan_Id"], dr["Action_Sequence"]);
                    if (!Convert.IsDBNull(dr["Server_Id"]))
                        queryStr += "&serverId=" + dr["Server_Id"];
                    // The latest log entry is HTML-encoded before the log link is appended; the ID
                    // combines the action group and action sequence so that each clue tip gets its
                    // own control ID.
                    ClueTip clueTip = new ClueTip
                    {
                        Text = string.Format("{0}<br /><br /><a href=\"{1}\" target=\"_blank\">[full log]</a>", Server.HtmlEncode(dr["Latest_LogEntry_Text"].ToString()), queryStr),
                        ImageUrl = null,
                        Title = dr["Action_Description"].ToString(),
                        ID = string.Format("ctlInProgressClueTip_{0}_{1}", dr["PlanActionGroup_Id"], dr["Action_Sequence"])
                    };
                    // Chooses the icon from this action's own status, not the whole execution's
                    // status: Canceled shares the Failed icon, and any unrecognised status shows
                    // as Pending.
                    switch ((string)dr["ExecutionStatus_Name"])
                    {
                        case "Canceled":
                        case "Failed":
                            clueTip.ImageUrl = StatusImg.GetStatusImageUrl(StatusType.Failed);
                            break;
                        case "Executing":
                            clueTip.ImageUrl = StatusImg.GetStatusImageUrl(StatusType.Loading);
                            break;
                        case "Pending":
                            clueTip.ImageUrl = StatusImg.GetStatusImageUrl(StatusType.Pending);
                            break;
                        case "Succeeded":
                            clueTip.ImageUrl = StatusImg.GetStatusImageUrl(StatusType.Success);
                            break;
                        default:
                            clueTip.ImageUrl = StatusImg.GetStatusImageUrl(StatusType.Pending);
                            break;
                    }
                    // Action items get an empty label, so their clue tip is the only text they
                    // show.
                    TimelineItem tim = new TimelineItem(clueTip, string.Empty) { DisplayOldStyleClueTip = true };
                    tim.Height = 60; //Min-width and height not really supported in css
                    this.ctlExecutionTimeline.Items.Add(tim);
                }
                TimelineItem tiExecutionComplete = new TimelineItem(new ClueTip() { Text = "Execution Complete", ImageUrl = this.ResolveUrl("~/Resources/Images/Icons/check-green.gif") }, "Execution Complete") { DisplayOldStyleClueTip = true };
                tiExecutionComplete.Height = 60; //Min-width and height not really supported in css
                this.ctlExecutionTimeline.Items.Add(tiExecutionComplete);

                // Walks the actions in order to fill the Last/Current/Next labels and stops at the
                // first Executing or Pending row. If it stops early, executionId and
                // executionStatus end up holding that row's values instead of the last row's.
                for (int i = 0; i < this.actionsInProgress.Rows.Count; i++)
                {
                    DataRow dr = this.actionsInProgress.Rows[i];
                    this.executionId = (int)dr["Execution_Id"];
                    this.executionStatus = (string)dr["BuildExecutionStatus_Name"];
                    string actionStatus = (string)dr["ExecutionStatus_Name"];
                    // Example: statuses [Succeeded, Executing, Pending] stop at i = 1, which shows
                    // row 1 as Current, row 0 as Last and row 2 as Next; the first and last rows
                    // skip Last and Next.
                    if (actionStatus.Equals("Executing"))
                    {
                        this.ctlCurrentAction.InnerText = "Current: " + (string)dr["Action_Description"];
                        this.ctlCurrentAction_Detail.InnerText = dr["Latest_LogEntry_Text"].ToString();
                        if (i > 0)
                        {
                            this.ctlLastAction.InnerText = "Last: " + (string)this.actionsInProgress.Rows[i - 1]["Action_Description"];
                        }
                        if (i < this.actionsInProgress.Rows.Count - 1)
                            this.ctlNextAction.InnerText = "Next: " + (string)this.actionsInProgress.Rows[i + 1]["Action_Description"];
                        break;
                    }
                    // When the first unfinished action is still Pending, only Next is set and Last
                    // keeps its markup default; for example, [Succeeded, Pending] shows row 1 as
                    // Next.
                    if (actionStatus.Equals("Pending"))
                    {
                        this.ctlNextAction.InnerText = "Next: " + (string)dr["Action_Description"];
                        break;
                    }
                    // Rows that are neither Executing nor Pending are passed over until the final
                    // row is reached.
                    if (i < this.actionsInProgress.Rows.Count - 1)
                        continue;
                    //Else, just find the last action executed
                    bool foundLast = false;
                    // Scans backwards from the end for the first row that is not Pending. Example:
                    // [Succeeded, Failed] reaches i = 1, and the scan finds Failed at j = 1 and
                    // shows it as Last.
                    for (int j = this.actionsInProgress.Rows.Count - 1; j >= 0; j--)
                    {
                        if (!this.actionsInProgress.Rows[j]["ExecutionStatus_Name"].Equals("Pending"))
                        {
                            this.ctlLastAction.InnerText = "Last: " + (string)this.actionsInProgress.Rows[j]["Action_Description"];
                            foundLast = true;
                        }
                        if (foundLast)
                            break;
                    }
                    if (foundLast)
                        break;
                }
                //executionStatus is set in the loop, so this is OK.
                this.btnCancelExecution.Enabled = (this.actionsInProgress.Rows.Count > 0 &&
                    (this.executionStatus.Equals("Executing") || this.executionStatus.Equals("Pending")) &&
                    WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutePlan_Cancel));
                // executionId keeps its default of 0 unless a row set it, and the details link is
                // shown only when it holds a positive ID.
                this.btnToggleView.Visible = executionId > 0;
                this.btnToggleView.NavigateUrl = "ExecutionDetails.aspx?executionId=" + this.executionId + "&noAutoRedirect=Y";
                this.ctlServiceNotRunningWarning.Visible = WUtil.SystemHealth.ServiceError;
            }
        }

        /// <summary>
        /// Load runs before postback event handlers, so executionId was already set from the
        /// current rows on this request; after cancelling, the page redirects to that execution's
        /// details page.
        /// </summary>
        protected void btnCancelExecution_Click(object sender, EventArgs e)
        {
            StoredProcs.Executions_CancelExecution(this.executionId).ExecuteNonQuery();
            Response.Redirect(WUtil.RoutedUrl<Executions.ExecutionDetails>(this.ApplicationId, "executionId=" + this.executionId));
        }
    }
}
