/*
 * Renders a modal for rejecting one build, given by its BuildId query argument, with an optional
 * multi-line rejection note. The build is read for its number in the title. The orange Reject
 * Build postback sends the build id and the note to Builds_RejectBuild and then closes the modal.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [CanonicalUrl("/builds/reject-build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.RejectBuild)]
    internal sealed class RejectBuildPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        public static string BuildUrl(int buildId)
        {
            return HttpArgumentProvider.BuildUrl<RejectBuildPage>(Arg(nameof(BuildId), buildId));
        }

        protected override void CreateChildControls()
        {
            var build = DB.Builds_GetBuildById(this.BuildId);
            this.Title = "Reject Build " + build.Build_Number;

            // The fixed ID ties the text box's posted value to the same control across the
            // postback, so the click handler can read what the user typed.
            var txtRejectionComments = new ValidatingTextBox()
            {
                Rows = 4,
                ID = "txtRejectionComments",
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine
            };

            var btnReject = new PostBackButtonLink
            {
                InnerText = "Reject Build",
                Class = "button solid orange"
            };
            btnReject.Click += (s, e) =>
            {
                // The note is trimmed first, so input made only of whitespace becomes empty before
                // AH.NullIf compares it with string.Empty.
                DB.Builds_RejectBuild(this.BuildId, AH.NullIf(txtRejectionComments.Text.Trim(), string.Empty));
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new P("Rejecting this build will prevent it from advancing to any further stages.")
                ),
                new SlimFormField("Rejection note:", txtRejectionComments),
                new ActionButtonContainer(
                    btnReject,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
