namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars_Deployments, with the columns its readers use.
/// </summary>
public sealed partial class Calendars_Deployments
{
}
