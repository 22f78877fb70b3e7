/*
 * Lists the approval requirements of one workflow step, chosen by the workflowId and environmentId
 * query values, and handles the move and delete links it renders for them. On load the page first
 * applies any action carried in the query string. It then redirects to the plain page, so a reload
 * cannot repeat the action. Without an action, it loads the step and its approvals and binds them
 * to the repeater. Each row's HTML comes from WriteApprovalRequirementRow, and its action links
 * carry a token from GetActionToken that the load handler must see again before it acts.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Workflows
{
    [Tag("workflows")]
    [Tag("approvals")]
    public class EditApprovals : HereticalPageBase
    {
        /// <summary>
        /// These stay null when the matching query value is missing or is not an integer, and they
        /// are passed to the stored procedures as int? either way.
        /// </summary>
        private int? workflowId = null;
        private int? environmentId = null;

        private DataTable approvalRequirements;
        private bool alternatingRow = true;

        protected PlaceHolder phApprovals;
        protected Repeater rptApprovalRequirements;
        protected Button btnAddUserApproval;
        protected Button btnAddGroupApproval;

        public EditApprovals()
        {
            this.Load += new EventHandler(this.EditApprovals_Load);
        }

        private void EditApprovals_Load(object sender, EventArgs e)
        {
            int workflowId = 0;
            if (int.TryParse(this.Request.QueryString["workflowId"], out workflowId))
            {
                this.workflowId = workflowId;
            }

            int environmentId = 0;
            if (int.TryParse(this.Request.QueryString["environmentId"], out environmentId))
            {
                this.environmentId = environmentId;
            }

            string actionType = this.Request.QueryString["act"];

            // Only the page's own action links carry act; they also carry seq, which is read with
            // int.Parse and so must be present and numeric.
            if (!string.IsNullOrEmpty(actionType))
            {
                int seq = int.Parse(this.Request.QueryString["seq"]);

                // An action runs only when tok equals this browser's cookie token. On a mismatch
                // the switch gets null and no case matches, so the page redirects without changing
                // anything; an act other than move or del behaves the same way.
                switch (this.Request.QueryString["tok"] == this.GetActionToken() ? actionType : null)
                {
                    case "move":
                        string dir = this.Request.QueryString["dir"];
                        // dir is passed through unchanged; the rendered links send U for up and D
                        // for down.
                        StoredProcs.Workflows_MoveApproval(this.workflowId, this.environmentId, seq, dir).ExecuteNonQuery();
                        break;
                    case "del":
                        // The del link reuses the add-or-remove procedure, passing only the step,
                        // seq and the code "R", with every other value null.
                        StoredProcs.Workflows_AddOrRemoveApproval(this.workflowId, this.environmentId, seq, null, null, null, null, null, "R", null).ExecuteNonQuery();
                        break;
                }
                
                // Response.Redirect ends the response, so the rest of the load handler does not
                // run. The target drops act, seq and tok, and it reads .Value, so both ids must
                // have parsed.
                this.Response.Redirect(string.Format("EditApprovals.aspx?workflowId={0}&environmentId={1}", this.workflowId.Value, this.environmentId.Value));
            }

            DataRow workflowStepRow = StoredProcs.Workflows_GetWorkflowStep(this.workflowId, this.environmentId).ExecuteDataRow();
            this.Title = string.Format("Approvals for {0} (step {1})", workflowStepRow["Environment_Name"], workflowStepRow["Step_Sequence"]);
            //Declare data objects
            approvalRequirements = StoredProcs.Workflows_GetPromotionApprovalRequirements(this.workflowId, this.environmentId).ExecuteDataTable();

            //Populate the page with data
            rptApprovalRequirements.DataSource = approvalRequirements;
            rptApprovalRequirements.DataBind();

            // With no rows, the placeholder's controls are replaced by a single message.
            if (approvalRequirements.Rows.Count == 0)
            {
                phApprovals.Controls.Clear();
                phApprovals.Controls.Add(new LiteralControl("No approvals have been entered for the selected workflow step yet.<br />"));
            }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.Workflow_Admin };
            }
        }

        /// <summary>
        /// Builds one table row for an approval: a principal cell, the description, then edit,
        /// move-up, move-down and delete links. Type G shows the group icon, the name and the
        /// required user count, while other types show the user icon and the name; names and
        /// descriptions are HTML-encoded.
        /// </summary>
        protected string WriteApprovalRequirementRow(DataRow approvalRequirementRow)
        {
            string orIndicator = null;
            // A Y draws a black top border on the principal cell and the four link cells, but not
            // on the description cell.
            if (approvalRequirementRow["Or_Indicator"].Equals("Y"))
            {
                orIndicator = " style=\"border-top: 1px solid black;\"";
            }

            StringBuilder builder = new StringBuilder("<tr class=\"" + (this.alternatingRow ? "even" : "odd") + "\">");

            builder.AppendFormat("<td{0}>", orIndicator);

            if (approvalRequirementRow["ApprovalType_Code"].Equals("G"))
            {
                builder.AppendFormat("<img src=\"{2}\" />{1} &mdash; {0} user(s)", approvalRequirementRow["RequiredInGroup_Count"], Server.HtmlEncode((string)approvalRequirementRow["User_Name"]), this.ResolveUrl("~/Resources/Images/Icons/principal-G.gif"));
            }
            else
            {
                builder.Append("<img src=\"" + this.ResolveUrl("~/Resources/Images/Icons/principal-U.gif") + "\" />" + Server.HtmlEncode((string)approvalRequirementRow["User_Name"]));
            }

            builder.Append("</td>");

            builder.AppendFormat("<td>{0}</td>", (string.IsNullOrEmpty(approvalRequirementRow["Approval_Description"].ToString())) ? "<i>no description</i>" : Server.HtmlEncode(approvalRequirementRow["Approval_Description"].ToString()));

            // The edit link keeps the current query string, so it still carries workflowId and
            // environmentId, and it adds this approval's sequence and type.
            builder.AppendFormat(
                "<td{2}><a href=\"{0}\"><img src=\"{1}\" style=\"border: 0px;\" /></a></td>",
                "EditApproval.aspx" + this.Request.Url.Query + "&approvalSequence=" + approvalRequirementRow["Approval_Sequence"].ToString() + "&prinType=" + approvalRequirementRow["ApprovalType_Code"].ToString(),
                this.ResolveUrl("~/Resources/Images/Icons/edit.png"),
                orIndicator
            );

            // Example: on EditApprovals.aspx?workflowId=3&environmentId=5, the row with sequence 2
            // gets an up link ending in ?workflowId=3&environmentId=5&seq=2&act=move&dir=U&tok=
            // followed by the token, which the load handler then acts on.
            builder.AppendFormat(
                "<td{2}><a href=\"{0}\"><img src=\"{1}\" style=\"border: 0px;\" /></a></td>",
                this.Request.Url.PathAndQuery + "&seq=" + approvalRequirementRow["Approval_Sequence"].ToString() + "&act=move&dir=U&tok=" + this.GetActionToken(),
                this.ResolveUrl("~/Resources/Images/Icons/arrow-up.png"),
                orIndicator
            );

            builder.AppendFormat(
                "<td{2}><a href=\"{0}\"><img src=\"{1}\" style=\"border: 0px;\" /></a></td>",
                this.Request.Url.PathAndQuery + "&seq=" + approvalRequirementRow["Approval_Sequence"].ToString() + "&act=move&dir=D&tok=" + this.GetActionToken(),
                this.ResolveUrl("~/Resources/Images/Icons/arrow-down.png"),
                orIndicator
            );

            builder.AppendFormat(
                "<td{2}><a href=\"{0}\"><img src=\"{1}\" style=\"border: 0px;\" /></a></td>",
                this.Request.Url.PathAndQuery + "&seq=" + approvalRequirementRow["Approval_Sequence"].ToString() + "&act=del&tok=" + this.GetActionToken(),
                this.ResolveUrl("~/Resources/Images/Icons/delete.png"),
                orIndicator
            );

            builder.Append("</tr>");

            // Flipping after each row makes consecutive calls alternate between even and odd,
            // starting with even.
            this.alternatingRow = !this.alternatingRow;

            return builder.ToString();
        }

        private string actionToken;

        /// <summary>
        /// The token the action links carry, kept in a cookie of this browser (the pages hold no session state); a
        /// link made elsewhere cannot know it.
        /// </summary>
        private string GetActionToken()
        {
            // The token is read or created once per request and cached. As a result, every link in
            // one response carries the same value and the cookie is added at most once.
            if (this.actionToken == null)
            {
                this.actionToken = this.Request.Cookies["EditApprovals_ActionToken"]?.Value;
                if (string.IsNullOrEmpty(this.actionToken))
                {
                    this.actionToken = Guid.NewGuid().ToString("N");
                    // A new 32-hex-digit token is issued when the browser sent none; HttpOnly
                    // keeps the cookie out of page scripts.
                    this.Response.Cookies.Add(new HttpCookie("EditApprovals_ActionToken", this.actionToken) { HttpOnly = true });
                }
            }
            return this.actionToken;
        }

        /// <summary>
        /// Opens EditApproval.aspx for this step with no approvalSequence, unlike the row edit
        /// links; the group button does the same but adds prinType=G.
        /// </summary>
        protected void btnAddUserApproval_Click(object sender, EventArgs e)
        {
            this.Response.Redirect(string.Format("EditApproval.aspx?workflowId={0}&environmentId={1}", this.workflowId, this.environmentId));
        }

        protected void btnAddGroupApproval_Click(object sender, EventArgs e)
        {
            this.Response.Redirect(string.Format("EditApproval.aspx?workflowId={0}&environmentId={1}&prinType=G", this.workflowId, this.environmentId));
        }
    }
}
