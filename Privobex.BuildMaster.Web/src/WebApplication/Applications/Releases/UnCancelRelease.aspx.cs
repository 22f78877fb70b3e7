/*
 * Confirms and then restores a cancelled release, identified by the releaseNumber query value.
 * Load runs on every request, postbacks included, before the button handler. It rejects releases
 * that are missing or not cancelled and explains the restore. When the application allows only one
 * active release, it also warns which active release would be cancelled. The button handler
 * restores the release and closes the pop-up.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using HtmlTextWriter = System.Web.UI.HtmlTextWriter;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    [Tag("releases")]
    public class UnCancelRelease : HereticalPopUpPageBase
    {
        protected InfoBox ctlInfo;
        protected InfoBox ctlWarning;
        protected Button btnUnCancel;

        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        public UnCancelRelease()
        {
            this.Load += this.UnCancelRelease_Load;
        }

        private void UnCancelRelease_Load(object sender, EventArgs e)
        {
            var release = StoredProcs.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber).Execute().Releases_Extended.FirstOrDefault();
            if (release == null)
                throw new InvalidOperationException("No release to restore.");
            // Because this check also runs on postback, the click handler is reached only while
            // the release is still cancelled.
            if (!release.ReleaseStatus_Name.Equals(ReleaseStatus.Cancelled))
                throw new InvalidOperationException("Cannot restore a release that is not cancelled.");

            this.Title = "Restore Release " + release.Release_Name;
            this.ctlInfo.Controls.Add(new P(string.Format("Restoring release {0} will restore the release to active status.", release.Release_Name)));
            // Looks for a conflicting active release only when the application does not allow
            // several at once; the warning names the first active release returned.
            if (ApplicationContext.ApplicationRow["AllowMultipleActiveReleases_Indicator"].Equals(YN.No))
            {
                var rel = StoredProcs.Releases_GetReleases( ApplicationContext.ApplicationId, ReleaseStatus.Active ).Execute().FirstOrDefault();

                if (rel != null)
                {
                    // Both release names are HTML-encoded because InnerHtml is written as markup,
                    // and the info box is hidden so that only the warning shows.
                    this.ctlWarning.Controls.Add(
                        new Div
                        {
                            InnerHtml = string.Format(
                                "Restoring release {0} will cause release {1} to be canceled." +
                                "<br /><br />If you want to restore release {0} without canceling existing active releases, turn on the \"Allow Multiple Active Releases\" option in <a target=\"_top\" href=\"../Properties/EditApplication.aspx\">Application Settings</a>.",
                                Server.HtmlEncode(release.Release_Name),
                                Server.HtmlEncode(rel.Release_Name)
                            )
                        }
                    );
                    this.ctlInfo.Visible = false;
                }
            }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ReleaseCancel };
            }
        }

        protected void btnUnCancel_Click(object sender, EventArgs e)
        {
            // The release status was already checked by Load earlier in this same postback, so the
            // handler restores without checking it again.
            StoredProcs.Releases_UnCancelRelease(this.ApplicationId, this.ReleaseNumber).ExecuteNonQuery();
            this.CloseWindow(true);
        }
    }
}
