/*
 * Runs an OtterScript stored in a raft through the shared nested-script base. CreateNestedScript
 * looks the named item up and hands its content to the context, after which the base binds
 * Parameters and copies outputs. As a scripting operation it reports no arguments or environment
 * variables and OtterScript as its language.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Extensibility.ScriptingProviders;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ScriptLanguages;

namespace Privobex.BuildMaster.Extensibility.Operations.OtterScript;

[ScriptAlias("OSCall")]
[DisplayName("OSCall")]
[DefaultProperty(nameof(ScriptName))]
[Description("Executes an OtterScript Script stored in a raft.")]
public sealed class OSCallOperation : InvokeOtterScriptOperationBase, IScriptingOperation
{
    [Required]
    [ScriptAlias("Name")]
    [DisplayName("Name")]
    [Description("The name of the script asset.")]
    public string? ScriptName { get; set; }
    /// <summary>
    /// Overrides the base property, which ignores sets, so the Parameters map given in script
    /// reaches the base's parameter binding.
    /// </summary>
    [ScriptAlias("Parameters")]
    public override IReadOnlyDictionary<string, RuntimeValue> Parameters { get; set; }
    string? IScriptingOperation.Arguments { get => null; set { } }
    IReadOnlyDictionary<string, string>? IScriptingOperation.EnvironmentVariables { get => null; set { } }
    ScriptLanguageInfo IScriptingOperation.ScriptLanguage => new OtterScriptLanguage();

    protected override INestedOtterScript? CreateNestedScript(IOperationExecutionContext context)
    {
        // The extension picks the raft item kind: "Deploy" is looked up as a Script item, while
        // "deploy.otter" in any casing is looked up as a File item. A missing item logs an error
        // and returns null, so the base ends without running.
        if (!this.ScriptName!.EndsWith(".otter", StringComparison.OrdinalIgnoreCase))
        {
            var script = SDK.GetRaftItem(RaftItemType.Script, this.ScriptName, context);
            if (script is null)
            {
                this.LogError($"Could not find script {this.ScriptName}.");
                return null;
            }

            return context.CreateNestedOtterScript(script.Content);
        }
        else
        {
            var script = SDK.GetRaftItem(RaftItemType.File, this.ScriptName, context);
            if (script is null)
            {
                this.LogError($"Could not find script {this.ScriptName}.");
                return null;
            }

            return context.CreateNestedOtterScript(script.Content);
        }
    }
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        => new(
            new RichDescription(
                "OSCall ",
                new Hilite((string?)config[nameof(ScriptName)])
            )
        );
}
