/*
 * Shows one application's releases in a drag-sortable table under a navigation banner and a
 * warning, and saves a new sequence when a row is dropped. The nested table class queries the
 * releases, builds one row per release keyed by its release number, and hands the static
 * ResequenceRelease method to the table as its Ajax callback. That callback reads the moved and
 * swapped ids and the application id, looks up the swapped release's sequence and assigns it to
 * the moved release. The ApplicationId property is the page's IApplicationHandler member, and both
 * the banner and the table use its Id.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [CanonicalUrl("/releases/resequence")]
    [Privobex.Web.PageFree.PageTitle("Resequence Releases")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    internal sealed class ResequenceReleasesPage : BuildMasterSimplePage, IApplicationHandler
    {
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// The id is the only value in the URL; the page reads it back through IApplicationHandler.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildUrlBase<ResequenceReleasesPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // The banner's one link returns to the release list filtered to this application, and
            // the warning appears above the table on every load, whether or not there are
            // releases.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId.Id, this.Title)
                {
                    { "Releases", ListReleasesPage.BuildUrl(this.ApplicationId) }
                },
                new ContentContainer(
                    InfoBox.Warning(
                        new P(
                            new B("Resequence Warning:"),
                            " In addition to changing the display ordering, resequencing releases can alter the behavior of configuration file deployments and change script execution order. If this application has had existing configuration file or change script deployments, use caution when resequencing releases."
                        )
                    ),
                    new ReleaseResequenceTable(this.ApplicationId.Id, ResequenceRelease)
                )
            );
        }

        /// <summary>
        /// The callback carries its own ManageReleases requirement and takes only the HttpContext,
        /// so every value it uses comes from the request.
        /// </summary>
        [AjaxMethod]
        [WriteExceptionsAsText]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
        private static void ResequenceRelease(HttpContext context)
        {
            // Parsing stays outside the try block, so a parse failure is not wrapped, and args
            // stays in scope for the message built in the catch.
            var args = SortableStyledTableArgs.Parse(context);

            try
            {
                // Id is the key of the dragged row, which the table fills with the release number;
                // SwappedId is the row whose place it takes.
                var id = args.Id;
                var swappedId = args.SwappedId;
                // The target sequence is read fresh from the database, not from the client, so a
                // stale page still resequences against current values.
                var seq = DB.Releases_GetReleaseSlim(args.ApplicationId, swappedId).Release_Sequence;

                // The moved release takes the swapped release's sequence. For example, dropping
                // release 2.0 onto release 1.5, stored at sequence 3, calls this with 2.0 and 3.
                // How the other releases shift is left to this call.
                DB.Releases_ResequenceRelease(args.ApplicationId, id, seq);
            }
            catch (Exception ex)
            {
                // Wraps the failure with both release ids and the slot index so the text written
                // back to the browser identifies the failed move; the inner exception is kept.
                throw new Exception(
                    $"An unexpected error occurred while trying to resequence Release {args.Id} to Release {args.SwappedId} (in slot {args.Index}): {ex.Message}.",
                    ex
                );
            }
        }

        private sealed class ReleaseResequenceTable : SimpleVirtualCompositeControl
        {
            /// <summary>
            /// All querying and row building happens here in the constructor, so the release list
            /// is read once per page build.
            /// </summary>
            public ReleaseResequenceTable(int applicationId, Action<HttpContext> resequence)
            {
                // Without a delegate the table could not post moves, so construction fails early.
                if (resequence == null) throw new InvalidOperationException("A resequence action is required.");

                // HandleSelector matches the P with class handle in each row's last cell, so only
                // the move icon starts a drag. AjaxData carries the application id that the
                // callback reads as args.ApplicationId.
                var table = new SortableStyledTable
                {
                    MakeSortableDelegate = resequence,
                    HandleSelector = "p.handle",
                    AjaxData = "applicationId: " + applicationId,
                };

                table.Rows.Add(
                    new StyledTableHeaderRow(
                        "Release Number", 
                        "Release Name", 
                        "Status", 
                        "Created Date", 
                        String.Empty
                    )
                );

                // Rows appear in the order this call returns them.
                var dtReleases = DB.Releases_GetReleases(applicationId);

                // An empty application gets a single row spanning all five header columns instead
                // of an empty table.
                if (dtReleases.Count == 0)
                {
                    table.Rows.Add(
                        new StyledTableRow(
                            new StyledTableCell(
                                "There are no releases of this application."
                            )
                            { 
                                ColumnSpan = 5
                            }
                        )
                    );
                }
                else 
                {
                    // Each row has five cells after its key: a SecuredLink to the release overview
                    // tied to the ViewApplication task, the name, a status block (Active plain,
                    // Deployed success, Cancelled warning, anything else secondary), the created
                    // date, and the drag handle.
                    foreach (var r in dtReleases)
                    {
                        // The release number is the row key sent back as the id when the row is
                        // moved.
                        table.AddRow(
                            r.Release_Number,
                            new SecuredLink
                            {
                                Text = r.Release_Number,
                                NavigateUrl = ReleaseOverviewPage.BuildUrl(r.Application_Id, r.Release_Id),
                                Tasks = new[] { BuildMasterSecuredTask.ViewApplication },
                                ApplicationId = r.Application_Id
                            },
                            r.Release_Name,
                            new InfoBlock(r.ReleaseStatus_Name)
                            {
                                BlockType = AH.Switch<string, InfoBlockType>(r.ReleaseStatus_Name)
                                    .Case(ReleaseStatus.Active, InfoBlockType.Default)
                                    .Case(ReleaseStatus.Deployed, InfoBlockType.Success)
                                    .Case(ReleaseStatus.Cancelled, InfoBlockType.Warning)
                                    .Default(InfoBlockType.Secondary)
                                    .End(),
                                Solid = false
                            },
                            WUtil.FormatUtcDateTime(r.CreatedOn_Date),
                            new ActionButtonContainer(
                                new P(new Img("/resources/images/icons/move.svg"))
                                { 
                                    Class = "handle",
                                    IsIdRequired = false
                                }
                            )
                        );
                    }
                }

                // The table is the control's only child.
                this.Controls.Add(table);
            }
        }
    }
}
