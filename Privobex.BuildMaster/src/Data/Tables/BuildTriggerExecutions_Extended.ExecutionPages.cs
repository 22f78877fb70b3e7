namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The trigger's names the execution pages show; the schema's view has no such columns yet, so
/// they read as null.
/// </summary>
public sealed partial class BuildTriggerExecutions_Extended
{
    public string RepositoryMonitor_Name { get; set; }
    public int? Webhook_Id { get; set; }
    public string Webhook_Name { get; set; }
}
