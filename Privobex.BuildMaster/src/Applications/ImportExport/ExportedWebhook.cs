/*
 * Copies a webhook row into a serializable export record holding its name, configuration, plan
 * name and two flags.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

#nullable enable

[JsonObject]
public sealed class ExportedWebhook
{
    public ExportedWebhook()
    {
    }
    public ExportedWebhook(Webhooks_Extended w)
    {
        this.Name = w.Webhook_Name;
        this.Config = w.Webhook_Configuration;
        // The indicator columns are cast explicitly so that the non-nullable bool properties can
        // receive them.
        this.Active = (bool)w.Active_Indicator;
        this.Plan = w.Plan_Name;
        this.CreateVariables = (bool)w.CreateVariables_Indicator;
    }

    public string? Name { get; set; }
    public string? Config { get; set; }

    public bool Active { get; set; }
    public string? Plan { get; set; }
    public bool CreateVariables { get; set; }
}
