namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Environments, with the columns its readers use.
/// </summary>
public sealed partial class Environments
{
    public int Environment_Id { get; set; }
    public string Environment_Name { get; set; }
}
