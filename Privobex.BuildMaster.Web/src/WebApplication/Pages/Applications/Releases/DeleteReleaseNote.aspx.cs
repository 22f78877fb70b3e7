/*
 * Modal confirmation page that deletes one note from a release. BuildUrl puts the release number
 * and note sequence number in the query string, the page shows a warning with a confirm button,
 * and the confirm postback deletes the note and closes the modal.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [ModalPage]
    [PageTitle("Delete Note")]
    [ApplicationCanonicalUrl("/releases/delete-note")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditReleaseNotes)]
    [Tag("releases")]
    internal sealed class DeleteReleaseNotePage : ReleasePageBase
    {
        /// <summary>
        /// Bound from the query string; together with the release's id it identifies which note to
        /// delete.
        /// </summary>
        [QueryStringArgument]
        public int SequenceNumber { get; set; }

        public static string BuildUrl(int applicationId, string releaseNumber, int sequenceNumber)
        {
            return BuildBaseUrl<DeleteReleaseNotePage>(applicationId, Arg("ReleaseNumber", releaseNumber), Arg("SequenceNumber", sequenceNumber));
        }

        protected override void CreateChildControls()
        {
            var btnYes = new PostBackButtonLink { InnerText = "Yes, delete note" };
            btnYes.Click += (s, e) =>
                {
                    // The base class looks up the release on first access of Release, which in
                    // this page happens here, inside the click handler.
                    DB.Releases_DeleteReleaseNote(this.Release.Release_Id, this.SequenceNumber);
                    this.CloseModalWindow(false);
                };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, new P("Are you sure you want to delete this note?")),
                new ActionButtonContainer(btnYes, new CloseModalButtonLink())
            );
        }
    }
}
