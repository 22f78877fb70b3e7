/*
 * Pop-up form for rejecting one build, identified by the application plus the release and build
 * numbers from the query string. It loads the build to title the page and name the next
 * environment. It then builds a note box and a submit button. The button's click handler rejects
 * the build with the entered note and closes the window.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("builds")]
    internal sealed class RejectBuild : LegacyPopUpPageBase
    {
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.BuildReject };
        private string ReleaseNumber => this.Request.QueryString["releaseNumber"];
        private string BuildNumber => this.Request.QueryString["buildNumber"];

        protected override void CreateChildControls()
        {
            var build = StoredProcs.Builds_GetBuild(
                this.ApplicationId,
                this.ReleaseNumber,
                this.BuildNumber
            ).Execute().FirstOrDefault();

            // An unknown release/build pair stops the page here rather than rendering a form for
            // nothing.
            if (build == null)
                throw new InvalidOperationException("Build not found.");

            this.Title = string.Format("Reject {0} {1} Build {2}", build.Application_Name, build.Release_Number, build.Build_Number);

            var txtRejectionComments = new TextBox
            {
                ID = "txtRejectionComments",
                Width = 300,
                Rows = 3,
                TextMode = TextBoxMode.MultiLine
            };
            var submitButton = new Button
            {
                CssClass = "button",
                Text = "Reject Build"
            };

            submitButton.Click += (s, e) =>
            {
                // The build is looked up again at click time; if it is missing, the
                // null-conditional passes a null id to the reject procedure.
                StoredProcs.Builds_RejectBuild(
                    DB.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber)?.Build_Id,
                    txtRejectionComments.Text
                ).ExecuteNonQuery();

                // Runs only after the rejection call returns, so an exception from it leaves the
                // window open.
                this.CloseWindow(true);
            };

            // When the build has no next environment name, the description falls back to the
            // phrase "the next environment".
            this.MainContent.Add(
                new PageHeading
                {
                    Description = string.Format("Rejecting this build will prevent it from advancing to {0}, and any further environments. This cannot be undone.", Util.CoalesceStr(build.Next_Environment_Name, "the next environment"))
                },
                new FormFieldGroup(
                    "Rejection Note",
                    "Optionally, describe the conditions or circumstances surrounding this rejection.",
                    true,
                    new StandardFormField(string.Empty, txtRejectionComments)
                ),
                new ActionButtonContainer(submitButton, new CloseModalButtonLink())
            );

            // Focuses the note box once the page is ready, using ClientID because the rendered id
            // can differ from the server-side ID.
            AdditionalHeadContent.Add(new RenderJQueryDocReadyDelegator(w => w.Write("$('#{0}').focus();", txtRejectionComments.ClientID)));
        }
    }
}
