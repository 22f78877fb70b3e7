/*
 * Runs inline OtterScript text as a nested script through the shared base, and treats blank text
 * as a warning with no run.
 */
using System.ComponentModel;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.OtterScript;

[ScriptAlias("OSExec")]
[DisplayName("OSExec")]
[DefaultProperty(nameof(ScriptText))]
[Description("Executes an OtterScript string.")]
public sealed class OSExecOperation : InvokeOtterScriptOperationBase
{
    [Required]
    [ScriptAlias("ScriptText")]
    [DisplayName("Script text")]
    public string? ScriptText { get; set; }

    protected override INestedOtterScript? CreateNestedScript(IOperationExecutionContext context)
    {
        // Whitespace-only text also counts as empty, and returning null makes the base stop
        // without error.
        if (string.IsNullOrWhiteSpace(this.ScriptText))
        {
            this.LogWarning("Script is empty; nothing to do.");
            return null;
        }

        return context.CreateNestedOtterScript(this.ScriptText);
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        var script = config["ScriptText"].ToString();

        // Long scripts are shortened for display: a 30-character script shows its first 20
        // characters plus "...", while one of 25 or fewer appears whole.
        if (script?.Length > 25) script = script[..20] + "...";

        return new ExtendedRichDescription(
            new RichDescription(
                "OSExec",
                 new Hilite(script)
            )
        );
    }
}
