namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListenerExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class EventListenerExecutions_Extended
{
}
