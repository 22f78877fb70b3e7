/*
 * Pop-up page that shows the log of one build execution. It reads ids from the query string, loads
 * the execution row for the heading and title, then asks for log entries filtered by plan, action
 * sequence, server and plan action. While it walks the log rows, it inserts an action group
 * heading and an action heading whenever the group or sequence changes, with that action's custom
 * variable values, then adds one div per log message. Whether variable values may be shown depends
 * on the user's right for this execution's application and environment.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Html;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Xml;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Diagnostics;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Executions
{
    [Tag("executions")]
    public class ViewLog : HereticalPopUpPageBase
    {
        private int executionId;
        private int planId;
        /// <summary>
        /// Values of zero or below mean no filter; ViewLog_Load passes them on as null.
        /// </summary>
        private int actionSequence;
        /// <summary>
        /// Stays null unless serverId in the query string parses as an int.
        /// </summary>
        private int? serverId;

        private DataRow exec;

        protected string logText;
        protected HtmlGenericControl divBodyHeading;
        protected HtmlGenericControl divConsole;

        /// <summary>
        /// Reads the execution row, so it only works after InitializeHttpArguments has loaded exec.
        /// </summary>
        protected override int EnvironmentId { get { return (int)this.exec["Environment_Id"]; } }
        private int? BuildExecutionPlanActionId { get { return Util.Int.ParseN(this.Request.QueryString["buildExecutionPlanActionId"]); } }

        public ViewLog()
        {
            this.PreInit += new EventHandler(this.ViewLog_PreInit);
            this.Load += new EventHandler(this.ViewLog_Load);
        }
        protected internal override void InitializeHttpArguments()
        {
            this.executionId = this.parseQueryStringId("executionId", true);
            this.planId = this.parseQueryStringId("planId", false);
            this.actionSequence = this.parseQueryStringId("actionSequence", false);

            int serverIdValue;
            if (int.TryParse(this.Context.Request.QueryString["serverId"], out serverIdValue))
            {
                this.serverId = serverIdValue;
            }

            // exec is set before the base call, so EnvironmentId has a row to read from that point
            // on.
            this.exec = StoredProcs.Builds_GetExecution(this.executionId).ExecuteDataRow();

            base.InitializeHttpArguments();
        }

        private void ViewLog_PreInit(object sender, EventArgs e)
        {
        }

        private void ViewLog_Load(object sender, EventArgs e)
        {
            this.exec = StoredProcs.Builds_GetExecution(this.executionId).ExecuteDataRow();

            this.divBodyHeading.InnerText = string.Format(
                "Build {0} for {1} {2} ({3})",
                this.exec["Build_Number"],
                this.exec["Application_Name"],
                this.exec["Release_Name"],
                WUtil.FormatUtcDateTime((DateTime)this.exec["ExecutionStart_Date"], DateTimeFormat.DateTime)
            );

            int? planId = null;
            if (this.planId > 0)
                planId = this.planId;

            int? actionSeq = null;
            if (this.actionSequence > 0)
                actionSeq = this.actionSequence;

            // The fifth argument is Y only when the user may view variable values for this
            // application and environment, and N otherwise; the nullable filters travel as null
            // when they were not given.
            DataTable executionLog = StoredProcs.Builds_GetExecutionLog(this.executionId, planId, actionSeq, this.serverId, WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Executions_ViewVariableValues, this.ApplicationId, this.EnvironmentId) ? "Y" : "N", this.BuildExecutionPlanActionId).ExecuteDataTable();

            // The MinValue sentinels differ from any real id, so the first row always opens both a
            // group heading and an action heading.
            int lastActionGroupId = int.MinValue;
            int lastActionSequence = int.MinValue;
            foreach (DataRow row in executionLog.Rows)
            {
                // Headings are emitted per run of consecutive rows. For example, rows with (group,
                // sequence) of (5,1), (5,1), (5,2), (6,1) give group 5, action 1, two messages,
                // action 2, one message, then group 6, action 1, one message.
                if (!row["Original_PlanActionGroup_Id"].Equals(lastActionGroupId) || !row["Original_Action_Sequence"].Equals(lastActionSequence))
                {
                    //New Action reached/processed
                    if (!row["Original_PlanActionGroup_Id"].Equals(lastActionGroupId))
                    {
                        //New Action Group reached/processed
                        HtmlGenericControl divActionGroup = new HtmlGenericControl("div");

                        divActionGroup.Attributes["class"] = "ActionGroupHeading";
                        divActionGroup.InnerText = string.Format(
                            "Action Group {0}: {1}",
                            row["PlanExecution_Sequence"],
                            Util.Coalesce(row["ActionGroup_Name"], row["Deployable_Name"], "All Deployables")
                        );

                        this.divConsole.Add(divActionGroup);
                    }

                    HtmlGenericControl divAction = new HtmlGenericControl("div");

                    divAction.Attributes["class"] = "ActionHeading";
                    divAction.InnerText = string.Format(
                        "Action {0}: {1}",
                        row["Original_Action_Sequence"],
                        row["ExecutionAction_Description"]
                    );

                    // render variable values, split by comma
                    var div = new Div
                    {
                        Class = "Debug",
                        InnerHtml =
                        String.Join(
                            ", ",
                            StoredProcs
                                .BuildExecutionPlanAction_GetVariableValues(((int)row["BuildExecution_PlanAction_Id"]), "N")
                                .Execute()
                                .Select( var => HttpUtility.HtmlEncode( var.Variable_Name + "=" + var.Value_Text ) )
                                .ToArray()
                        ),
                    };

                    // Each name=value pair is HTML-encoded before joining, because the result goes
                    // into InnerHtml; an action with no variables shows none instead.
                    if (div.InnerHtml == "")
                        div.InnerHtml = "none";

                    div.InnerHtml = "Custom Variables: " + div.InnerHtml;
                    
                    // The action heading and its variable line are added together and the last
                    // seen ids are updated, so later rows of the same action only add messages.
                    this.divConsole.Add(divAction, div);
                    lastActionGroupId = (int)row["Original_PlanActionGroup_Id"];
                    lastActionSequence = (int)row["Original_Action_Sequence"];
                }

                HtmlGenericControl divMessage = new HtmlGenericControl("div");
                // The numeric log level is cast to MessageLevel and its name becomes the CSS
                // class; InnerText encodes the message text.
                divMessage.Attributes["class"] = ((MessageLevel)row["LogEntry_Level"]).ToString();
                divMessage.InnerText = row["LogEntry_Text"].ToString();

                this.divConsole.Add(divMessage);
            }

            this.Title = string.Format(
                "Log for build {0} for {1} {2}",
                this.exec["Build_Number"],
                this.exec["Application_Name"],
                this.exec["Release_Name"]
            );
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.Executions_View };
            }
        }
    }
}
