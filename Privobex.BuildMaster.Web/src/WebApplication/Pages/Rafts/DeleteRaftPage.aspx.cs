/*
 * Shows a modal dialog that asks the user to confirm deleting the raft named by the query-string
 * id. The page loads the raft only to build the warning text: one note for the default raft, one
 * for a raft stored in the database and one for a raft kept in a directory on disk. The raft is
 * deleted only when the Delete button posts back, and the dialog then closes.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.Documentation;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensions.RaftRepositories;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [PageTitle("Delete Raft")]
    [CanonicalUrl("/administration/rafts/delete")]
    [ModalPage(MinimumHeight = 350)]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSources)]
    internal sealed class DeleteRaftPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Bound from the query string and read again in the delete callback on postback.
        /// </summary>
        [IdQueryStringArgument]
        public RaftId RaftId { get; set; }

        /// <summary>
        /// The argument name "RaftId" matches the property above, so the link round-trips the id.
        /// </summary>
        public static string BuildUrl(RaftId raftId) => HttpArgumentProvider.BuildUrl<DeleteRaftPage>(Arg("RaftId", raftId));

        protected override async System.Threading.Tasks.Task CreateChildControlsAsync()
        {
            // The raft object is disposed once the controls are built, so the delete callback
            // below does not touch it.
            using (var raft = await Factory.CreateRaftAsync(this.RaftId))
            {
                // An unknown raft id closes the dialog at once instead of showing an empty
                // confirmation.
                if (raft == null)
                {
                    this.CloseModalWindow();
                    return;
                }

                // The default-raft note is visible when the name equals the default name in any
                // letter case. The two type checks pick at most one storage warning, and a raft of
                // any other type shows neither. The directory path falls back to an empty string,
                // so the hidden box never gets null text.
                this.MainContent.Add(
                    InfoBox.Info(
                        new P(
                            new B("Are you sure you want to delete this raft?")
                        ),
                        new P(
                            "Deleting the ",
                            new B(raft.RaftName),
                            " raft cannot be undone, and may cause errors in your jobs or plans."
                        ),
                        new P(
                            "Because is the ",
                            new I("Default"),
                            " raft, all operations and jobs that don't explicitly reference a raft will need to."
                        )
                        {
                            Visible = RaftRepository2.DefaultName.Equals(raft.RaftName, StringComparison.OrdinalIgnoreCase)
                        }
                    ),
                    new InfoBox("Because this raft is stored in BuildMaster's database, the contents will also be permanently deleted.")
                    {
                        BoxType = InfoBoxType.Warning,
                        Visible = raft is Privobex.BuildMaster.Extensibility.RaftRepositories.DatabaseRaftRepository2
                    },
                    new InfoBox("Deleting the raft will not remove the raft's contents from disk: ", (raft as DirectoryRaftRepository2)?.RepositoryPath ?? "")
                    {
                        BoxType = InfoBoxType.Warning,
                        Visible = raft is DirectoryRaftRepository2
                    },
                    new ActionButtonContainer(
                        new PostBackButtonLink("Delete Raft", () =>
                        {
                            // Deletion runs only on the postback from this button, keyed by the
                            // query-string id rather than the raft object loaded while building
                            // the page.
                            DB.Rafts_DeleteRaft(this.RaftId);
                            // The dialog closes only after the delete call returns; if that call
                            // throws, this line is not reached and the dialog stays open.
                            this.CloseModalWindow();
                        }),
                        new CloseModalButtonLink { InnerText = "Cancel" }
                    )
                );
            }
        }
    }
}
