/*
 * Returns the progress of one release build's execution as a JavaScript object literal in plain
 * text, built from the same Plans_GetActionsInProgress rows for the application and the
 * query-string release and build numbers. Each action row becomes one entry in "updates", followed
 * by summary fields for the executing action group, the execution ID and the overall status. The
 * caller's access is checked against the environment of the last row only after the body is built,
 * and nothing is written unless that check passes. Any exception becomes a plain-text error body
 * with status 403 for security failures and 500 for everything else.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Privobex.BuildMaster.Data;
using System.Data;
using System.Web.SessionState;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using System.Text;
using Privobex.BuildMaster.Extensibility.Actions;
using static Privobex.BuildMaster.Util;
using System.Security;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    /// <summary>
    /// Returns the status of the current execution.
    /// </summary>
    public class ExecutionInProgressHandler : IHttpHandler
    {
        /// <summary>
        /// The content type is set before the try block, so error bodies are sent as text/plain
        /// too; CompleteRequest runs in every case, including after an error.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            // Perform target action
            try
            {
                this.ProcessRequestInternal(context);
            }
            catch (Exception ex)
            {
                // The full exception text is written as the body, and a failed authorization check
                // arrives here as a SecurityException with status 403.
                context.Response.StatusCode = (ex is SecurityException) ? 403 : 500;
                context.Response.Write(ex.ToString());
            }
            finally
            {
                context.ApplicationInstance.CompleteRequest();
            }
        }

        /// <summary>
        /// These fields hold per-request state, which is why IsReusable returns false and each
        /// request gets its own instance.
        /// </summary>
        private int applicationId;
        private int executionId; //extracted from data
        private int environmentId; //extracted from data
        private string releaseNumber; //extracted from querystring
        private string buildNumber; //extracted from querystring

        private void ProcessRequestInternal(HttpContext context)
        {
            this.applicationId = ApplicationContext.ApplicationId;
            this.releaseNumber = context.Request.QueryString["releaseNumber"];
            this.buildNumber = context.Request.QueryString["buildNumber"];
            //GET THE DATA
            DataTable dt = StoredProcs.Plans_GetActionsInProgress(this.applicationId, this.releaseNumber, this.buildNumber).ExecuteDataTable();
            StringBuilder b = new StringBuilder();
            int currentGroupSequence = 0;
            string currentGroup = null;
            string executionStatus = null;
            // Output is assembled by hand with unquoted keys and single-quoted values, so it is a
            // JavaScript literal rather than strict JSON; every string value passes through
            // JavaScript.JsonEncode first.
            b.Append("{ updates: [ ");
            int rowsProcessed = 0;
            foreach (DataRow dr in dt.Rows)
            {
                rowsProcessed++;

                string actionType = null;
                string serverName = null;
                string targetServer = null;
                // A configuration that does not deserialize to an ActionBase throws here and ends
                // in a 500 response.
                ActionBase persistObj = (ActionBase)Persistence.DeserializeFromPersistedObjectXml((string)dr["Action_Configuration"]);
                // Only agent-based actions get a targetServer, using the row's Server_Name or
                // "N/A" when it is null; for other actions targetServer stays null.
                if (persistObj is AgentBasedActionBase)
                {
                    actionType = typeof(AgentBasedActionBase).ToString();
                    serverName = (string)StoredProcs.Environments_GetServer(1).ExecuteDataRow()["Server_Name"];
                    if (!dr["Server_Name"].Equals(DBNull.Value))
                        targetServer = (string)dr["Server_Name"];
                    else
                        targetServer = "N/A";
                }
                else
                {
                    actionType = typeof(ActionBase).ToString();
                    serverName = (string)StoredProcs.Environments_GetServer(1).ExecuteDataRow()["Server_Name"];
                }
                // A comma follows every entry except the last; for example, with 3 rows, entries 1
                // and 2 get commas and entry 3 gets none.
                b.AppendFormat("{{ executionId: {0}, planId: {1}, planActionGroupId: {2}, actionSequence: {3}, status: '{4}', generalActionTypeName: '{5}', serverName: '{6}', sourceServer: '{7}', targetServer: '{8}', actionDescription: '{9}', actionLog: '{10}' }}{11} ",
                    dr["Execution_Id"],
                    dr["Plan_Id"],
                    dr["PlanActionGroup_Id"],
                    dr["Action_Sequence"],
                    JavaScript.JsonEncode((string)dr["ExecutionStatus_Name"], true),
                    JavaScript.JsonEncode(actionType, true),
                    JavaScript.JsonEncode(dr["Server_Name"].ToString(), true),
                    JavaScript.JsonEncode(serverName, true),
                    JavaScript.JsonEncode(targetServer, true),
                    JavaScript.JsonEncode((string)dr["Action_Description"], true),
                    JavaScript.JsonEncode(FormatLog(dr["Latest_LogEntry_Text"].ToString()), true),
                    rowsProcessed < dt.Rows.Count ? "," : ""
                    );

                // The last row wins for executionId and environmentId; with no rows, both stay 0,
                // "updates" is empty and the summary strings are null.
                this.executionId = (int)dr["Execution_Id"];
                this.environmentId = (int)dr["Environment_Id"];
                // The current group is taken from the Executing row, and if several rows are
                // Executing, the last one wins.
                if (dr["ExecutionStatus_Name"].Equals("Executing"))
                {
                    currentGroupSequence = (int)dr["PlanActionGroup_Sequence"];
                    currentGroup = Util.CoalesceStr(dr["ActionGroup_Name"], dr["Deployable_Name"], "All Deployables");
                }
                executionStatus = (string)dr["BuildExecutionStatus_Name"];
            }
            b.Append("], ");
            b.AppendFormat("currentActionGroupSequence: {0}, currentActionGroupName: '{1}', executionId: {2}, executionStatus: '{3}', buildNumber: '{4}', releaseNumber: '{5}'",
                currentGroupSequence,
                JavaScript.JsonEncode(currentGroup, true),
                this.executionId,
                JavaScript.JsonEncode(executionStatus, true),
                JavaScript.JsonEncode(this.buildNumber, true),
                JavaScript.JsonEncode(this.releaseNumber, true)
                );
            b.Append(" }");

            // Check if current user is allowed to perform this action
            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutePlan_ViewExecutionDetails, this.environmentId))
                throw new SecurityException("User is not authorized to view execution details");

            // Clears any buffered output before the single write, so the response holds only the
            // built object.
            context.Response.Clear();
            context.Response.Write(b.ToString());
        }

        public bool IsReusable
        {
            get { return false; }
        }
        /// <summary>
        /// Formats the log information by obtaining the last lines of the log passed and truncating
        /// them to a given length.
        /// </summary>
        /// <param name="log">The log to format.</param>
        /// <param name="linesToReturn">The number of the last lines to return. Should be greater than 0.</param>
        /// <param name="maxCharsPerLine">The number of characters to display per line.
        /// Display is never truncated if this is 3 or less.</param>
        private string FormatLog(string log)
        {
            // Keeps only the last non-empty line of the log, and trims it to its final 50
            // characters.
            return FormatLog(log, 1, 50);
        }
        /// <summary>
        /// Example with 5 lines and linesToReturn 2: indexes 3 and 4 are kept. A line longer than
        /// the limit becomes "..." plus its final characters, so an 80-character line with a
        /// 50-character limit returns 53 characters. Empty entries are dropped only when a single
        /// line is requested.
        /// </summary>
        private string FormatLog(string log, int linesToReturn, int maxCharsPerLine)
        {
            if (String.IsNullOrEmpty(log) || linesToReturn < 1)
            {
                return string.Empty;
            }
            //Split the log out into lines
            string logContent = log;
            string[] splitLines = logContent.Split(new string[] { System.Environment.NewLine }, linesToReturn > 1 ? StringSplitOptions.None : StringSplitOptions.RemoveEmptyEntries);
            //Get the last lines from the log, truncated if necessary
            List<string> logLines = new List<string>();
            for (int i = 0; i < Math.Min(splitLines.Length, linesToReturn); i++)
            {
                logLines.Add(splitLines[Math.Max(splitLines.Length - linesToReturn, 0) + i]);
                if (maxCharsPerLine > 3 && logLines[i].Length > maxCharsPerLine)
                {
                    logLines[i] = "..." + logLines[i].Substring(logLines[i].Length - maxCharsPerLine);
                }
            }
            return string.Join(System.Environment.NewLine, logLines.ToArray());
        }
    }
}
