namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Dashboards, with the columns its readers use.
/// </summary>
public sealed partial class Dashboards
{
}
