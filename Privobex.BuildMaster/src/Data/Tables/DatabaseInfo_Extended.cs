namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DatabaseInfo_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DatabaseInfo_Extended
{
}
