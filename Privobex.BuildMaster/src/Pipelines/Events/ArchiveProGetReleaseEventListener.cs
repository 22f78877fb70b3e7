/*
 * Turns this event setting into a ProGet operation statement. When Promote is set, it builds a
 * Promote-ProjectBuild action that carries BuildStage as its Stage argument; otherwise it builds
 * an Archive-ProjectBuild action with no arguments. GetDescription makes the same choice for
 * display.
 */
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Promote or Archive ProGet Build")]
[Description("Promotes a build in ProGet or sets the status of the related ProGet Project Build to archived.")]
public sealed class ArchiveProGetReleaseEventListener : RunStatementEventListener
{
    public bool Promote { get; set; }

    public string? BuildStage { get; set; }

    public bool Delete { get; set; }

    public override Statement ToStatement()
    {
        // The result is either ProGet::Promote-ProjectBuild or ProGet::Archive-ProjectBuild.
        var operationType = (this.Promote ? "Promote" : "Archive") + "-ProjectBuild";
        // Stage is passed only when promoting; an archive statement gets a null argument
        // dictionary rather than an empty one.
        return new ActionStatement(
            new QualifiedName(operationType, "ProGet"),
            this.Promote ? new Dictionary<string, string?>() { { "Stage", this.BuildStage } } : null,
            null,
            null
        );
    }

    public override ExtendedRichDescription GetDescription()
    {
        // A null BuildStage is shown as the literal text $PipelineStageName, while the statement
        // itself still carries null for Stage.
        return this.Promote
            ? new ExtendedRichDescription(
                new RichDescription("Promote ProGet Project Build"),
                new RichDescription("Promotes the related ProGet Project Build to the \"" + (this.BuildStage ?? "$PipelineStageName") + "\" stage.")
            )
            : new ExtendedRichDescription(
                new RichDescription("Archive ProGet Project Build"),
                new RichDescription("Sets the status of the related ProGet Project Build to archived.")
            );
    }
}
