/*
 * Shows a release's notes in a titled table with "add", edit and delete actions, optionally
 * narrowed to the notes of one build. The constructor computes canManage once and then fills the
 * table right away, because the row builder reads canManage to show or hide its links. Every modal
 * link and delete button names tblReleaseNotes in UpdateOnClose, so that table is the part tied to
 * each edit. Built from a build, the control shows only notes with that build number. Built from a
 * release, it shows notes with no build plus notes on active builds or the deployed build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ReleaseNotes : SimpleVirtualCompositeControl
    {
        private readonly BuildMaster.DataModels.ReleaseModel releaseModel;
        private readonly BuildMaster.DataModels.BuildModel buildModel;
        private readonly int applicationId;
        private readonly string releaseNumber;
        private readonly string buildNumber;
        private readonly bool canManage;
        /// <summary>
        /// This is created inline, so it exists even when the constructor returns early. The modal
        /// links and delete buttons refer to this one table through UpdateOnClose.
        /// </summary>
        private readonly StyledTable tblReleaseNotes = new StyledTable { IsIdRequired = true };

        /// <summary>
        /// The release comes from the build's own ReleaseModel, so a null model throws before the
        /// private constructor runs.
        /// </summary>
        public ReleaseNotes(BuildMaster.DataModels.BuildModel model)
            : this(model.ReleaseModel, model)
        {
        }
        /// <summary>
        /// Passing a null build gives a release-wide list, and the "add" link then carries no build
        /// id.
        /// </summary>
        public ReleaseNotes(BuildMaster.DataModels.ReleaseModel model)
            : this(model, null)
        {
        }

        private ReleaseNotes(BuildMaster.DataModels.ReleaseModel releaseModel, BuildMaster.DataModels.BuildModel buildModel)
        {
            // With a null release, no fields are set and no children are added, so the control
            // renders nothing.
            if (releaseModel == null)
                return;

            this.releaseModel = releaseModel;
            this.buildModel = buildModel;

            this.applicationId = releaseModel.Release.Application_Id;
            this.releaseNumber = releaseModel.Release.Release_Number;
            this.buildNumber = buildModel?.Build?.Build_Number;
            // Notes can be managed only while the release is Active, the build (if any) is Active,
            // and the user may add notes to the application. This one flag shows or hides the
            // "add" link, every sequence link and every delete button.
            this.canManage = releaseModel.Release.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Active && (buildModel == null || buildModel.Build.BuildStatus_Name == Data.Domains.BuildStatus.Active)
                && WebUserContext.CanPerformTask(
                    task: BuildMasterSecuredTask.Application_Releases_AddNote,
                    applicationId: this.applicationId
                );

            // EnumerateRows is an iterator, and AddRange runs it here. It must run after canManage
            // is assigned, because the rows read that flag.
            this.tblReleaseNotes.Rows.AddRange(this.EnumerateRows());

            this.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Notes",
                        new ActionButtonContainer(
                            new ModalHyperLink
                            {
                                InnerText = "add",
                                UpdateOnClose = this.tblReleaseNotes,
                                Href = EditReleaseNotePage.BuildUrl(this.releaseModel.ReleaseId, this.buildModel?.Build?.Build_Id)
                            }
                        )
                        {
                            Visible = this.canManage
                        }
                    ),
                    this.tblReleaseNotes
                )
                {
                    Classes = { "release-notes-container" }
                }
            );
        }

        private IEnumerable<StyledTableRow> EnumerateRows()
        {
            var release = this.releaseModel.Release;

            var notes = this.releaseModel.ReleaseNotes;

            // Build numbers match case-insensitively, so a build number of "1a" keeps notes
            // recorded against "1A".
            if (!string.IsNullOrEmpty(this.buildNumber))
            {
                notes = notes
                  .Where(n => string.Equals(this.buildNumber, n.Build_Number, StringComparison.OrdinalIgnoreCase))
                  .ToList();
            }
            else
            {
                // Notes attached to any build that is neither active nor the deployed build are
                // hidden; notes with no build are always kept.
                var buildsToShow = this.releaseModel.ActiveBuilds.Select(b => b.Build_Id).ToHashSet();
                if (this.releaseModel.DeployedBuild != null)
                    buildsToShow.Add(this.releaseModel.DeployedBuild.Build_Id);

                notes = notes
                  .Where(n => !n.Build_Id.HasValue || buildsToShow.Contains(n.Build_Id.Value))
                  .ToList();
            }

            foreach (var note in notes)
            {
                // Each row has three cells: the sequence link that opens the editor, the author
                // with the build number if any, the note text, and the added and edited times. The
                // "(edited ...)" suffix appears only when ModifiedOn_Date differs from
                // CreatedOn_Date.
                yield return new StyledTableRow(
                    new StyledTableCell(
                        new ModalHyperLink
                        {
                            InnerText = "#" + note.ReleaseNote_Sequence.ToString(),
                            Href = EditReleaseNotePage.BuildUrl(note.Release_Id, sequenceNumber: note.ReleaseNote_Sequence),
                            UpdateOnClose = this.tblReleaseNotes,
                            Visible = this.canManage
                        }
                    )
                    {
                        Width = 35
                    },
                    new StyledTableCell(
                        new Div(
                            new B(
                                note.CreatedBy_User_Name,
                                note.Build_Number == null ? string.Empty : (" (Build " + note.Build_Number + ")")
                            ),
                            ": ",
                            new Div(note.Notes_Text ?? string.Empty) { Class = "note-text" }
                        ),
                        new Div(
                            "Added " + WUtil.FormatFriendlyUserActionTime(note.CreatedBy_User_Name, note.CreatedOn_Date),
                            note.ModifiedOn_Date == note.CreatedOn_Date
                                ? string.Empty
                                : (" (edited " + WUtil.FormatFriendlyUserActionTime(note.ModifiedBy_User_Name, note.ModifiedOn_Date) + ")")
                        )
                        {
                            Class = "modified-by"
                        }
                    ),
                    new StyledTableCell(
                        new ActionButtonContainer(
                            new Web.Controls.SmallDeleteButton
                            {
                                UpdateOnClose = this.tblReleaseNotes,
                                Visible = this.canManage,
                                Href = DeleteReleaseNotePage.BuildUrl(note.Release_Id, note.ReleaseNote_Sequence),
                                ModalWidth = 500,
                                ModalHeight = 200
                            }
                        )
                    )
                    {
                        Width = 60
                    }
                );
            }

            // ColumnSpan 3 matches the three cells of a note row, so the message fills the table
            // width.
            if (notes.Count == 0)
            {
                yield return new StyledTableRow(
                    new StyledTableCell("No notes have been added.")
                    {
                        ColumnSpan = 3
                    }
                );
            }
        }
    }
}
