namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of UserDirectories, with the columns its readers use.
/// </summary>
public sealed partial class UserDirectories
{
    public bool Enabled_Indicator { get; set; }
    public string UserDirectory_Configuration { get; set; }
    public int UserDirectory_Id { get; set; }
    public string UserDirectory_Name { get; set; }
}
