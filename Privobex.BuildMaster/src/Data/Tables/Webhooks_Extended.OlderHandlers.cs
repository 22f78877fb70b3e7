namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Webhooks_Extended
{
    /// <summary>Whether the webhook's application is active; null for a global webhook.</summary>
    public bool? Application_Active_Indicator { get; set; }
}
