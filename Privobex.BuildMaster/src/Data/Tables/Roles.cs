namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Roles, with the columns its readers use.
/// </summary>
public sealed partial class Roles
{
    public int Role_Id { get; set; }
    public string Role_Name { get; set; }
}
