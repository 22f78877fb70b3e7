/*
 * A pop-up page where the current user records approvals for promoting a build to an environment.
 * During Init it loads the build and the environment named in the query string, and it refuses a
 * build that is missing or not "Active". It then creates a checkbox and a comment box for each
 * approval row returned for this user and the user's groups. The checkboxes are created in Init so
 * they take part in postback data loading, which is what raises CheckedChanged. Each checkbox
 * change writes an approval through Builds_AddApproval, using the row and comment box stored
 * against it in two dictionaries. The Approve button only closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Applications.Builds;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("approvals")]
    public class ApproveBuild : HereticalPopUpPageBase
    {
        protected PlaceHolder phApprovalList;
        protected Button btnApprove;
        protected CloseModalButtonLink btnCancel;

        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }
        private string BuildNumber
        {
            get { return this.Request.QueryString["buildNumber"]; }
        }

        protected override int EnvironmentId
        {
            get { return this.parseQueryStringId("environmentId"); }
        }

        /// <summary>
        /// Maps each dynamically created checkbox to its approval row, so the shared CheckedChanged
        /// handler can find the Approval_Sequence of whichever box fired. The map is refilled on
        /// every request in Init.
        /// </summary>
        private Dictionary<CheckBox, DataRow> checkboxData = new Dictionary<CheckBox, DataRow>();
        /// <summary>
        /// Pairs each checkbox with the comment box rendered beside it, so the handler saves the
        /// comments typed for that same approval.
        /// </summary>
        private Dictionary<CheckBox, TextBox> checkboxComments = new Dictionary<CheckBox, TextBox>();

        public ApproveBuild()
        {
            this.Init += this.ApproveBuild_Init;
        }

        void ApproveBuild_Init(object sender, EventArgs e)
        {
            var buildRow = StoredProcs.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber).ExecuteDataRow();
            // A missing build, or a build whose status is anything other than "Active" (for
            // example "Deployed"), throws before any approval controls are built.
            if (buildRow == null)
                throw new InvalidOperationException("Build not found.");
            if (!buildRow["BuildStatus_Name"].Equals("Active"))
                throw new InvalidOperationException("Build is not active");

            var environmentRow = StoredProcs.Environments_GetEnvironment(this.EnvironmentId).ExecuteDataRow();
            if (environmentRow == null)
                throw new InvalidOperationException("environment not found.");

            this.Title = string.Format(
                "Approve {0} {1} Build {2} to {3}",
                buildRow["Application_Name"],
                buildRow["Release_Name"],
                buildRow["Build_Number"],
                environmentRow["Environment_Name"]
            );

            // The user's groups go to the stored procedure as one newline-separated string; for
            // example, the groups "Dev" and "QA" become "Dev\nQA".
            var approvalData = StoredProcs.Builds_GetPromotionRequiredApprovalsByUser(
                ApplicationContext.ApplicationId,
                this.ReleaseNumber,
                this.BuildNumber,
                this.EnvironmentId,
                WebUserContext.Current.UserInfo.UserName,
                string.Join("\n", WebUserContext.Current.UserInfo.Groups)
            ).ExecuteDataTable();

            foreach (DataRow item in approvalData.Rows)
            {
                var chkApproved = new CheckBox();

                chkApproved.Text = item["Approval_Description"].ToString();
                chkApproved.CheckedChanged += chkApproved_CheckedChanged;
                // A DBNull Approval_Id marks an approval this user has not yet given, and its box
                // stays enabled and unchecked. A row that already has an id shows checked and
                // disabled, so it cannot be given again or withdrawn here.
                chkApproved.Enabled = Convert.IsDBNull(item["Approval_Id"]);
                chkApproved.Checked = !chkApproved.Enabled;

                var txtApprovalComments = new TextBox();
                txtApprovalComments.Text = item["Approval_Comments_Text"].ToString();
                txtApprovalComments.Style.Add(HtmlTextWriterStyle.Width, "200px");
                // The comment box follows the checkbox, so comments on an approval that is already
                // given are shown read-only.
                txtApprovalComments.Enabled = chkApproved.Enabled;

                this.phApprovalList.Add(
                    chkApproved,
                    "<div style='display:block; margin-left:20px; margin-bottom: 10px;'>",
                    txtApprovalComments,
                    "</div>",
                    new RenderJQueryDocReadyDelegator(w =>
                    {
                        // The emitted jQuery moves focus to the comment box when the checkbox is
                        // clicked. It finds the box by its name attribute, which ASP.NET renders
                        // from UniqueID.
                        w.Write("$('#{0}').click(function()", chkApproved.ClientID);
                        w.Write("{");
                        w.Write("  $('[name={0}]').focus();", txtApprovalComments.UniqueID);
                        w.Write("});");
                    })
                );

                this.checkboxData.Add(chkApproved, item);
                this.checkboxComments.Add(chkApproved, txtApprovalComments);
            }

            CUtil.GetJQuery(this).IncludePrivobexDefaulter = true;
        }


        /// <summary>
        /// ASP.NET raises change events before a button's Click on the same postback, so the
        /// approvals are already written by the time this closes the pop-up and refreshes the
        /// parent page.
        /// </summary>
        protected void btnApprove_Click(object sender, EventArgs e)
        {
            this.CloseWindow(refreshParentPage: true);
        }
        /// <summary>
        /// Casts the sender back to its checkbox and looks up its row and comment box in the two
        /// maps. The comment text is the value posted with this same request.
        /// </summary>
        private void chkApproved_CheckedChanged(object sender, EventArgs e)
        {
            StoredProcs.Builds_AddApproval(
                this.ApplicationId,
                this.ReleaseNumber,
                this.BuildNumber,
                this.EnvironmentId,
                (int)checkboxData[(CheckBox)sender]["Approval_Sequence"],
                WebUserContext.Current.UserInfo.UserName,
                string.Join("\n", WebUserContext.Current.UserInfo.Groups),
                comments: this.checkboxComments[(CheckBox)sender].Text
            ).ExecuteNonQuery();
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ApproveBuildPackage }; }
        }
    }
}
