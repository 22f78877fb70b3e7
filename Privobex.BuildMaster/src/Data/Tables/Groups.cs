namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Groups, with the columns its readers use.
/// </summary>
public sealed partial class Groups
{
    public string Group_Name { get; set; }
}
