/*
 * Confirms and then cancels one release of the current application, identified by the
 * releaseNumber query value. Load also runs on postback: it looks up the release, puts its name in
 * the pop-up title and shows a warning when the change-script query returns any rows. The button
 * handler then cancels the release with the entered notes and closes the window.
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
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    [Tag("releases")]
    public class CancelRelease : HereticalPopUpPageBase
    {
        protected FormFieldGroup ReleaseNotesFieldGroup;
        protected ValidatingTextBox txtNotes;
        protected InfoBox ctlChangeScriptWarning;
        protected Button btnCancelRelease;

        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        public CancelRelease()
        {
            this.Load += Page_Load;
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Throws when no release matches, so a missing or wrong releaseNumber stops the page,
            // on postbacks as well.
            var release = StoredProcs.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber).Execute().Releases_Extended.FirstOrDefault();

            if (release == null)
                throw new InvalidOperationException("Cannot find release");

            this.Title = "Cancel Release " + release.Release_Name;

            this.ctlChangeScriptWarning.Visible = StoredProcs.DatabaseChangeScripts_GetChangeScripts(this.ApplicationId, this.ReleaseNumber, global::Privobex.Data.YNIndicator.No)
                .ExecuteDataTable().Rows.Count > 0;
        }

        protected void btnCancelRelease_Click(object sender, EventArgs e)
        {
            // On invalid input the handler returns without cancelling, and the pop-up stays open.
            if (!this.Page.IsValid)
                return;

            StoredProcs.Releases_CancelRelease(this.ApplicationId, this.ReleaseNumber, this.txtNotes.Text).ExecuteNonQuery();
            // Closing happens only after the cancel call returns; if the stored procedure throws,
            // the window stays open.
            this.CloseWindow(true);
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ReleaseCancel };
            }
        }
    }
}
