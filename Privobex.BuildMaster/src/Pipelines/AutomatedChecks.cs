/*
 * Holds a pipeline's automated-check settings and reports whether any check is active.
 * HasAutomatedChecks is true when tests are required, closed issues are required, issue statuses
 * are listed, variables are non-empty, or either package flag is set.
 */
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privobex.BuildMaster.Pipelines;

public sealed class AutomatedChecks
{
    private Issues issues = new();

    public AutomatedChecks()
    {
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public UnitTestRequirements Tests { get; set; }

    public Issues Issues
    {
        get => this.issues ?? new();
        // A null assignment becomes an empty Issues, so HasAutomatedChecks can read
        // Issues.Statuses without a null check.
        set => this.issues = value ?? new();
    }

    public string? Variables { get; set; }

    public bool HasAutomatedChecks => this.Tests != UnitTestRequirements.NotRequired || this.Issues.Closed || this.Issues.Statuses.Count > 0 || !string.IsNullOrEmpty(this.Variables) || this.PackageOpenIssues || this.PackageUnstable; // this version names no requirement None

    public bool PackageOpenIssues { get; set; } = false;

    public bool PackageUnstable { get; set; } = false;
}
