namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of NamedUsers, with the columns its readers use.
/// </summary>
public sealed partial class NamedUsers
{
    public string User_Name { get; set; }
    public DateTime? LastAccessed_Date { get; set; }
}
