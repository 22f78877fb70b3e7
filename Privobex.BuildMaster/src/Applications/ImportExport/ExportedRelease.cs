/*
 * Builds the export record for one release from its row, its variables and its notes, nesting
 * ExportedVariable and ExportedNote objects so one JSON object carries the whole release.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedRelease
{
    public ExportedRelease()
	{
	}
    public ExportedRelease(Releases_Slim r, IEnumerable<ReleaseVariables> variables, IEnumerable<ReleaseNotes_Extended> notes)
    {
        this.ReleaseNumber = r.Release_Number;
        this.ReleaseStatus = r.ReleaseStatus_Name;
        this.ReleaseName = r.Release_Name;
        this.CreatedBy = r.CreatedBy_User_Name;
        // Created, modified and canceled dates are optional here, so each one goes through the
        // null-conditional call and exports as null when absent.
        this.CreatedOn = r.CreatedOn_Date?.GetDateTimeOffset();
        this.ModifiedBy = r.ModifiedBy_User_Name;
        this.ModifiedOn = r.ModifiedOn_Date?.GetDateTimeOffset();
        this.CanceledBy = r.CancelledBy_User_Name;
        this.CanceledOn = r.CancelledOn_Date?.GetDateTimeOffset();
        this.CanceledReason = r.CancelledReason_Text;
        // Release_Sequence is explicitly converted to int for the exported field.
        this.ReleaseSequence = (int)r.Release_Sequence;
        this.Pipeline = r.Pipeline_Name;
        this.FurthestBuild = r.Furthest_Build_Number;
        // Variables are turned into an array now, so the wrapped values are built once at
        // construction.
        this.Variables = variables.Select(v => new ExportedVariable(v)).ToArray();
        // Notes are left as a lazy Select with no ToArray, so the source is enumerated only when
        // Notes is read, and each read builds new ExportedNote objects from it.
        this.Notes = notes.Select(n => new ExportedNote(n));
    }

    public string ReleaseNumber { get; set; }
    public string ReleaseStatus { get; set; }
    public string ReleaseName { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTimeOffset? ModifiedOn { get; set; }
    public string CanceledBy { get; set; }
    public DateTimeOffset? CanceledOn { get; set; }
    public string CanceledReason { get; set; }
    public int ReleaseSequence { get; set; }
    public string Pipeline { get; set; }
    public string FurthestBuild { get; set; }
    public IEnumerable<ExportedVariable> Variables { get; set; }
    public IEnumerable<ExportedNote> Notes { get; set; }
}
