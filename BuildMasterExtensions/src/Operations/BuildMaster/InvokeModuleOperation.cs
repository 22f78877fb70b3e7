/*
 * Runs a stored module as an operation: ExecuteAsync checks ModuleName, fetches the module's bytes
 * with GetModuleAsync, compiles them, logs each compiler message, and hands the compiled block to
 * ExecuteModuleAsync with Arguments and CaptureOutputArguments. Each check returns early, so
 * ExecuteModuleAsync is reached only once a compiled script exists. GetDescription builds the
 * one-line summary for a configured instance from the ModuleName value in its configuration.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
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
    [ScriptAlias("Invoke-Module")]
    [DisplayName("Invoke Module")]
    [Description("Executes an OtterScript module stored in BuildMaster.")]
    [Tag("buildmaster")]
    [DefaultProperty(nameof(ModuleName))]
    [Example("# This will call the global \"MyModule\" module and pass in an argument called $name with value \"Steve\"\nInvoke-Module global::MyModule\n(\n    Arguments: %(name: Steve)\n);")]
    public sealed class InvokeModuleOperation : InvokeScriptOperationBase
    {
        [Required]
        [ScriptAlias("Module")]
        [DisplayName("Module")]
        [SuggestableValue(typeof(ModuleSuggestionProvider))]
        public string ModuleName { get; set; }

        [ScriptAlias("Arguments")]
        [DisplayName("Arguments")]
        [FieldEditMode(FieldEditMode.Multiline)]
        [Description("Specify arguments to pass in to the module using a map. If any required values are not supplied, a runtime error will be raised. For example: %(arg1: value, arg2: @(list,of,items))")]
        public IDictionary<string, RuntimeValue> Arguments { get; set; }

        [ScriptAlias("CaptureOutputArguments")]
        [DisplayName("Capture output arguments")]
        [Description("Specify output arguments to capture and set in the calling scope as variables using a list. For example: @(filePath,errorMessage)")]
        public IEnumerable<string> CaptureOutputArguments { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // A null, empty or whitespace-only name ends the operation with a logged error before
            // any lookup is attempted.
            if (string.IsNullOrWhiteSpace(this.ModuleName))
            {
                this.LogError("Missing required argument \"Module\".");
                return;
            }

            byte[] image = await this.GetModuleAsync(this.ModuleName, context);
            // A null image ends the operation here without any further message from this method.
            if (image == null) return;

            ScopedStatementBlock module;

            // The stream is read-only over the fetched bytes and is disposed as soon as
            // compilation finishes, before the module runs.
            using (var stream = new MemoryStream(image, false))
            {
                this.LogDebug("Processing module...");

                var output = Compiler.Compile(stream);
                // Error-level messages are logged as errors and every other level as a warning, so
                // even non-error messages appear as warnings.
                foreach (var error in output.Errors)
                    this.Log(error.Level == ScriptErrorLevel.Error ? MessageLevel.Error : MessageLevel.Warning, error.ToString());

                // A null Script stops the operation; the messages logged above carry the details
                // and this adds a summary error.
                if (output.Script == null)
                {
                    this.LogError("Errors detected in module.");
                    return;
                }

                module = output.Script;
            }

            // Both collections are passed as they stand and stay null when not configured.
            await this.ExecuteModuleAsync(module, context, this.Arguments, this.CaptureOutputArguments);
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // Reads ModuleName from config rather than from this instance; for example a value of
            // global::MyModule yields "Invoke module " followed by global::MyModule highlighted.
            return new(
                new RichDescription(
                    "Invoke module ",
                    new Hilite(config[nameof(ModuleName)])
                )
            );
        }
    }
}
