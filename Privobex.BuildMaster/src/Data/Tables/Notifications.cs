namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Notifications, with the columns its readers use.
/// </summary>
public sealed partial class Notifications
{
}
