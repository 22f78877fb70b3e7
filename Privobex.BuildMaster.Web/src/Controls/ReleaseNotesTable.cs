using System;
using System.Linq;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The older pages' table of the notes of a release, or of one build of it, as seen from one
    /// environment: notes tied to another environment are left out.
    /// </summary>
    public sealed class ReleaseNotesTable : StyledTableBase<ReleaseNotesTable>
    {
        public int ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }
        public string BuildNumber { get; set; }
        public int EnvironmentId { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            this.AddHeaderRow().AddHeaderCell(string.IsNullOrEmpty(this.BuildNumber) ? "Release Notes" : "Build Notes");

            var notes = StoredProcs.Releases_GetReleaseNotes(this.ApplicationId, this.ReleaseNumber, string.IsNullOrEmpty(this.BuildNumber) ? null : this.BuildNumber)
                .Execute()
                .Where(n => n.Environment_Id == null || n.Environment_Id == this.EnvironmentId);

            foreach (var note in notes)
            {
                this.AddRow().AddCell(
                    string.Format("#{0} {1}{2}: {3} (added {4})",
                        note.ReleaseNote_Sequence,
                        note.CreatedBy_User_Name,
                        note.Build_Number == null ? string.Empty : " (Build " + note.Build_Number + ")",
                        note.Notes_Text,
                        WUtil.FormatFriendlyUserActionTime(note.CreatedBy_User_Name, note.CreatedOn_Date))
                );
            }

            if (this.Rows.Count == 1)
                this.AddRow().AddCell("No notes have been added.");

            base.OnPreRender(e);
        }
    }
}
