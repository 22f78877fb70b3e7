/*
 * Runs as a single Ensure-Tag action in the Git namespace, with one Tag argument built from the
 * Tag property and the literal $ReleaseNumber.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Tag Release in Git")]
[Description("Tags the git repository byCreates and pushes a tag to a git repository.")]
public sealed class GitTagEventListener : RunStatementEventListener
{
    public string? Tag { [return: NotNull] get; set; }

    /// <summary>
    /// The argument key is the property name, so renaming Tag changes the argument the action
    /// receives.
    /// </summary>
    public override Statement ToStatement() => new ActionStatement(new QualifiedName("Ensure-Tag", "Git"), new Dictionary<string, string>()
    {
        [nameof (Tag)] = AH.CoalesceString(this.Tag, "$ReleaseNumber")
    });

    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Tag Release in Git"));
}
