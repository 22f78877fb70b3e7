namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ReleaseNotes_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ReleaseNotes_Extended
{
    public int Application_Id { get; set; }
    public int? Build_Id { get; set; }
    public string Build_Number { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime CreatedOn_Date { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime ModifiedOn_Date { get; set; }
    public string Notes_Text { get; set; }
    public int ReleaseNote_Sequence { get; set; }
    public int Release_Id { get; set; }
    public string Release_Number { get; set; }
}
