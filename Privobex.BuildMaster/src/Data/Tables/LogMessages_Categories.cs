namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of LogMessages_Categories, with the columns its readers use.
/// </summary>
public sealed partial class LogMessages_Categories
{
    public string Category_Name { get; set; }
}
