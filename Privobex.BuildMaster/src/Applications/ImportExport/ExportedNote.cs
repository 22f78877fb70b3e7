/*
 * Copies one release note row into a flat JSON shape; the row constructor fills it on export, and
 * the empty constructor lets Json.NET build it on import.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedNote
{
    public ExportedNote()
    {
    }
    public ExportedNote(ReleaseNotes_Extended n)
    {
        this.Text = n.Notes_Text;
        this.CreatedBy = n.CreatedBy_User_Name;
        // Both row dates go through GetDateTimeOffset, so the exported timestamps are
        // DateTimeOffset values and not the row's own date type.
        this.CreatedOn = n.CreatedOn_Date.GetDateTimeOffset();
        this.ModifiedBy = n.ModifiedBy_User_Name;
        this.ModifiedOn = n.ModifiedOn_Date.GetDateTimeOffset(); 
    }

    public string Text { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTimeOffset ModifiedOn { get; set; }
}
