/*
 * Compiles and runs script source supplied inline as text. ExecuteAsync skips empty text with a
 * warning, logs the whole text at debug level, compiles it with Compiler.CompileText, logs each
 * compiler message, and returns the task from ExecutePlanAsync, which receives AdditionalVariables
 * and CaptureOutputVariables. There is no fetch step and the method is not async, so early exits
 * return ExecuteOperation.Complete instead of awaiting anything.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.Diagnostics;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [Undisclosed]
    [ScriptNamespace("BuildMaster", PreferUnqualified = true)]
    [ScriptAlias("Invoke-OtterScript")]
    [Description("Executes OtterScript specified as a string.")]
    [Tag("buildmaster")]
    [DefaultProperty(nameof(ScriptText))]
    [Example("# This will output \"Hello, Steve\"\nInvoke-OtterScript\n(\n  Text: >> \n    set $MyName = Steve;\n    Log-Information Hello, `$MyName; \n    >>,\n  CaptureOutputArguments: @(MyName)\n);\n\n# This will output \"Hello, Steve\"\nLog-Information Hello, $MyName;")]
    public sealed class InvokeOtterScriptOperation : InvokeScriptOperationBase
    {
        [Required]
        [ScriptAlias("Text")]
        [DisplayName("Script text")]
        public string ScriptText { get; set; }

        [ScriptAlias("AdditionalVariables")]
        [DisplayName("Additional variables")]
        [FieldEditMode(FieldEditMode.Multiline)]
        [Description("Specify variables to pass in to the script using a map. For example: %(var1: MyVariableValue, var2: @(list,of,items))")]
        public IDictionary<string, RuntimeValue> AdditionalVariables { get; set; }

        [ScriptAlias("CaptureOutputVariables")]
        [DisplayName("Capture output variables")]
        [Description("Specify variables to capture and set in the calling scope using a list. For example: @(filePath,errorMessage)")]
        public IEnumerable<string> CaptureOutputVariables { get; set; }

        public override Task ExecuteAsync(IOperationExecutionContext context)
        {
            // Empty or whitespace-only text counts as nothing to do: it logs a warning, not an
            // error, and the operation completes without compiling.
            if (string.IsNullOrWhiteSpace(this.ScriptText))
            {
                this.LogWarning("Specified script is empty; nothing to do.");
                return ExecuteOperation.Complete;
            }

            // The entire script text goes into the debug log, so a long script produces an equally
            // long entry.
            this.LogDebug($"Processing script: {this.ScriptText}");

            var output = Compiler.CompileText(this.ScriptText);
            // Error-level messages become errors and every other level becomes a warning.
            foreach (var error in output.Errors)
                this.Log(error.Level == ScriptErrorLevel.Error ? MessageLevel.Error : MessageLevel.Warning, error.ToString());

            // A null Script ends the operation after the summary error; a Task is still returned
            // because the method is not async.
            if (output.Script == null)
            {
                this.LogError("Errors detected in script.");
                return ExecuteOperation.Complete;
            }

            // The Task is returned rather than awaited, so the caller's await covers the script's
            // execution; both collections may be null when unset.
            return this.ExecutePlanAsync(output.Script, context, this.AdditionalVariables, this.CaptureOutputVariables);
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // The whole configured Text value is highlighted after the fixed prefix.
            return new(
                new RichDescription(
                    "Invoke OtterScript starting with ",
                    new Hilite(config[nameof(ScriptText)])
                )
            );
        }
    }
}
