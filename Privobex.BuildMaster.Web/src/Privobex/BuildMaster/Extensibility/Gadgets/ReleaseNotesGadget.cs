/*
 * Builds the release notes gadget as one table: a header, one row per note returned by the stored
 * procedure, a placeholder row when there are none, and an add row when the user may create notes.
 * Each note row has edit and delete modal links, and each is shown or hidden by a permission check
 * against that note's environment. The edit, delete and add links all pass the same table to a
 * PartialRenderDirective keyed "release-notes" for when their modal closes.
 */
using System;
using System.Web.UI;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using EditReleaseNotePage = Privobex.BuildMaster.Web.WebApplication.Pages.Releases.EditReleaseNotePage;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;
using PartialRenderDirective = Privobex.BuildMaster.Web.Controls.PartialRenderDirective;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>
    /// The gadget is offered only at application and release scope.
    /// </summary>
    [GadgetProperties("Release Notes", "Displays release notes.", GadgetScope.Application | GadgetScope.Release)]
    public sealed class ReleaseNotesGadget : GadgetBase
    {
        /// <summary>
        /// Lists the notes for the context's release, or for one build when a build number is set,
        /// with per-note edit and delete links and an add link.
        /// </summary>
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            // The header text depends on the build number. Null or empty gives "Release Notes",
            // and a value such as "12" gives "Build Notes". ColumnSpan 3 matches the three cells
            // each note row adds.
            var tbl = new StyledTable(new StyledTableHeaderRow(new StyledTableHeaderCell(string.IsNullOrEmpty(context.BuildNumber) ? "Release Notes" : "Build Notes") { ColumnSpan = 3 }))
            {
                // A fixed ID rather than a generated one, so the table that every
                // PartialRenderDirective points at keeps the same identity.
                ID = "tblReleaseNotes"
            };

            // The build number is passed through as given, so it narrows the notes to one build
            // only when it is set. Each note appends exactly one row after the header, which the
            // later row count relies on.
            foreach (var note in StoredProcs.Releases_GetReleaseNotes(
                context.ApplicationId,
                context.ReleaseNumber,
                context.BuildNumber
                ).Execute())
            {
                // The build label appears only on notes tied to a build; edit and delete
                // visibility is checked against that note's own environment, so permissions can
                // differ row by row.
                tbl.Rows.Add(new StyledTableRow(
                    new StyledTableCell("#" + note.ReleaseNote_Sequence) { Width = 35 },
                    new StyledTableCell(
                        new Div(
                            new B(
                                note.CreatedBy_User_Name,
                                note.Build_Number != null ? " (Build " + note.Build_Number + Util.ConcatN(", ", note.Environment_Name) + ")" : string.Empty
                            ),
                            ": ", note.Notes_Text ?? string.Empty
                        ),
                        new Div("Added " + WUtil.FormatFriendlyUserActionTime(note.CreatedBy_User_Name, note.CreatedOn_Date)
                            + (note.ModifiedOn_Date != note.CreatedOn_Date
                                ? " (edited " + WUtil.FormatFriendlyUserActionTime(note.ModifiedBy_User_Name, note.ModifiedOn_Date) + ")" 
                                : string.Empty)
                        )
                        {
                            // This smaller italic line always shows when the note was added. It
                            // adds the "edited" part only when ModifiedOn_Date differs from
                            // CreatedOn_Date, so a note with equal timestamps shows just "Added
                            // ...".
                            Style = "font-size:80%;font-style:italic;"
                        }
                    ),
                    new StyledTableCell(new ActionButtonContainer(
                        new ModalHyperLink
                        {
                            NavigateUrl = EditReleaseNotePage.BuildUrl(note.Release_Id, sequenceNumber: note.ReleaseNote_Sequence),
                            CssClass = "SmallEditButton",
                            UpdateOnClose = new PartialRenderDirective(tbl, "release-notes"),
                            Visible = WebUserContext.CanPerformTask(SecuredTask.Release_EditReleaseNote, context.ApplicationGroupId, context.ApplicationId, note.Environment_Id)
                        },
                        new ModalHyperLink
                        {
                            NavigateUrl = DeleteReleaseNotePage.BuildUrl(note.Application_Id, note.Release_Number, note.ReleaseNote_Sequence),
                            CssClass = "SmallDeleteButton",
                            ModalWidth = 500,
                            ModalHeight = 200,
                            UpdateOnClose = new PartialRenderDirective(tbl, "release-notes"),
                            Visible = WebUserContext.CanPerformTask(SecuredTask.Release_DeleteReleaseNote, context.ApplicationGroupId, context.ApplicationId, note.Environment_Id)
                        }))
                    {
                        // Denied links are made invisible rather than removed, so this fixed-width
                        // action cell is present on every note row.
                        Width = 60
                    }
                ));
            }

            // Only the header row is present, so the query returned no notes; a placeholder row
            // keeps the table from rendering empty.
            if (tbl.Rows.Count == 1)
                tbl.Rows.Add(new StyledTableRow(new StyledTableCell("No notes have been added.") { ColumnSpan = 3 }));

            // Creating a note is checked with no environment, unlike edit and delete, which use
            // the note's environment.
            if (WebUserContext.CanPerformTask(SecuredTask.Release_CreateReleaseNote, context.ApplicationGroupId, context.ApplicationId, null, null))
            {
                // The release id is looked up on each render. A build lookup runs only when
                // BuildNumber is non-null. If that lookup returns null, the ?. operator passes a
                // null build id, so the link is built without one.
                tbl.Rows.Add(new StyledTableRow(new StyledTableCell(
                    new OpenModalButtonLink
                    {
                        Href = EditReleaseNotePage.BuildUrl(DB.Releases_GetReleaseSlim(context.ApplicationId, context.ReleaseNumber).Release_Id, context.BuildNumber == null ? null : DB.Builds_GetBuild(context.ApplicationId, context.ReleaseNumber, context.BuildNumber)?.Build_Id),
                        InnerText = "Add Note",
                        UpdateOnClose = new PartialRenderDirective(tbl, "release-notes")
                    })
                {
                    // Spans all three columns, like the header and the placeholder row.
                    ColumnSpan = 3
                }));
            }

            // The table holds the header, then either the note rows or the placeholder, then the
            // add row if the user may create notes.
            return tbl;
        }
    }
}
