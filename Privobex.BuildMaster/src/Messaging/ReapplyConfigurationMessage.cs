namespace Privobex.BuildMaster.Messaging;

/// <summary>
/// Control message with no data: the web application changed configuration the service keeps (its pipelines), so the
/// service reads it again.
/// </summary>
public sealed class ReapplyConfigurationMessage : ServiceMessage
{
}
