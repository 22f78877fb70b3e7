/*
 * Exports one repository item as a plan holding exactly one version built from the same item; the
 * empty constructor lets Json.NET fill Versions with any number on import.
 */
using System.ComponentModel;
using Privobex.Extensibility.RaftRepositories;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedPlan
{
    public string Name { get; set; }
    public string Type { get; set; }
    [DefaultValue(true)]
    public bool Active { get; set; } = true;
    public string Environment { get; set; }
    public IEnumerable<ExportedPlanVersion> Versions { get; set; }

    public ExportedPlan()
    {
    }
    public ExportedPlan(RaftItem2 p)
    {
        this.Name = p.ItemName;
        // DeploymentPlan items get "T" and every other item type gets "D"; for example, a
        // DeploymentPlan item exports Type "T".
        this.Type = p.ItemType == RaftItemType.DeploymentPlan ? "T" : "D";
        this.Active = true;
        // Environment is never set here, so it stays null on export.
        this.Versions = [new ExportedPlanVersion(p)];
    }
}
