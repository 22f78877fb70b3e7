/*
 * Simulates starting a Windows service without touching any real service. ExecuteAsync only writes
 * log lines around a one-second wait, and GetDescription builds the editor summary from the
 * configured Name. The script alias and namespace attributes expose it as Start-Service under
 * Mocks.
 */
using System.ComponentModel;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Mocks;

[Undisclosed]
[DisplayName("Mock Start Service")]
[Description("Starts a mock Windows service.")]
[ScriptAlias("Start-Service")]
[ScriptNamespace("Mocks", PreferUnqualified = false)]
[DefaultProperty(nameof(Name))]
[MockOperation]
public sealed class MockStartServiceOperation : ExecuteOperation
{
    [ScriptAlias("Name")]
    [Description("The name of the service to start.")]
    [Required]
    public string? Name { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.LogInformation("This operation mocks starting a Windows service named " + this.Name + " and would normally be replaced by the Windows::Start-Service operation.");
        this.LogInformation("Running mock start service operation...");
        // The wait uses the execution's cancellation token, so cancelling the run ends it early
        // with a cancellation exception and the final "started" line is never logged.
        await Task.Delay(1000, context.CancellationToken);
        this.LogInformation(this.Name + " service started.");
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        => new(
            new RichDescription("Start Mock Windows Service"),
            new RichDescription(
                "named ",
                config[nameof(Name)]
            )
        );
}
