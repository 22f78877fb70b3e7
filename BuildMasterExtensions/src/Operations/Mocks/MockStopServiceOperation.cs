/*
 * Simulates stopping a Windows service. ExecuteAsync writes log lines around a one-second wait and
 * never contacts a real service, while GetDescription shows the configured Name in the summary.
 */
using System.ComponentModel;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Mocks;

[Undisclosed]
[DisplayName("Mock Stop Service")]
[Description("Stops a mock Windows service.")]
[ScriptAlias("Stop-Service")]
[ScriptNamespace("Mocks", PreferUnqualified = false)]
[DefaultProperty(nameof(Name))]
[MockOperation]
public sealed class MockStopServiceOperation : ExecuteOperation
{
    [ScriptAlias("Name")]
    [Description("The name of the service to start.")]
    [Required]
    public string? Name { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.LogInformation("This operation mocks stopping a Windows service named " + this.Name + " and would be replaced by the Windows::Stop-Service operation.");
        this.LogInformation("Running mock stop service operation...");
        // Cancelling the run aborts this wait through the context's token, and then the "stopped"
        // line is skipped.
        await Task.Delay(1000, context.CancellationToken);
        this.LogInformation(this.Name + " service stopped.");
    }

    /// <summary>
    /// Reads Name from the passed configuration rather than from this instance's property, since
    /// the description is built from config alone.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        => new(
            new RichDescription("Stop Mock Windows Service"),
            new RichDescription(
                "named ",
                config[nameof(Name)]
            )
        );
}
