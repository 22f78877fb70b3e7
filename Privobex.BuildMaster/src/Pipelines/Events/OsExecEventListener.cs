/*
 * Wraps raw OtterScript as a listener: the text becomes the ScriptText argument of an OsExec
 * action, and the description shows the same text.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Pipelines.Events;

[Undisclosed]
public sealed class OsExecEventListener : RunStatementEventListener
{
    public string? OtterScript { [return: NotNull] get; set; }

    /// <summary>
    /// The script is passed verbatim and is neither parsed nor validated here.
    /// </summary>
    public override Statement ToStatement() => new ActionStatement(new QualifiedName("OsExec"), new Dictionary<string, string>()
    {
        ["ScriptText"] = this.OtterScript
    });

    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Execute OtterScript starting with: ", this.OtterScript));
}
