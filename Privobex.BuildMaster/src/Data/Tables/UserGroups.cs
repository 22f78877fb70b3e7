namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of UserGroups, with the columns its readers use.
/// </summary>
public sealed partial class UserGroups
{
    public string Group_Name { get; set; }
    public string User_Name { get; set; }
}
