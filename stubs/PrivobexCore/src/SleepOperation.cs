// Stand-in for the maker's core extension (PrivobexCore): the Sleep operation the sample plans call.
using System.ComponentModel;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.Extensions.Operations.General;

/// <summary>Waits the given number of seconds (ends early when the execution is cancelled).</summary>
[ScriptAlias("Sleep")]
[DisplayName("Sleep")]
[Description("Waits for a number of seconds.")]
[DefaultProperty(nameof(Seconds))]
public sealed class SleepOperation : ExecuteOperation
{
    [Required]
    [ScriptAlias("Seconds")]
    [DisplayName("Seconds")]
    public int Seconds { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.LogInformation($"Sleeping for {this.Seconds} seconds...");
        await Task.Delay(TimeSpan.FromSeconds(this.Seconds), context.CancellationToken);
    }
}
