namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ApplicationGroups, with the columns its readers use.
/// </summary>
public sealed partial class ApplicationGroups
{
    public string ApplicationGroup_Description { get; set; }
    public int ApplicationGroup_Id { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public int? Parent_ApplicationGroup_Id { get; set; }
}
