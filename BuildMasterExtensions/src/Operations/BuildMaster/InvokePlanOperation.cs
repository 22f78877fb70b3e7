/*
 * Runs a stored script by name, accepting the obsolete Invoke-Plan and Plan aliases alongside
 * Invoke-Script and Script. ExecuteAsync validates PlanName, fetches the script bytes through
 * GetPlanAsync, compiles them from a read-only stream, logs each compiler message, and passes the
 * compiled block with AdditionalVariables and CaptureOutputVariables to ExecutePlanAsync. Apart
 * from the fetch and execute calls and the property names, the flow matches the stored-module
 * operation.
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
    [ScriptAlias("Invoke-Script")]
    [ScriptAlias("Invoke-Plan", Obsolete = true)]
    [DisplayName("Invoke Script")]
    [Description("Executes an OtterScript-based Script stored in BuildMaster.")]
    [Tag("buildmaster")]
    [DefaultProperty(nameof(PlanName))]
    [Example("# This will call the global \"MyDeploy\" script and pass in a variable called $name with value \"Steve\"\nInvoke-Plan global::MyDeploy\n(\n    AdditionalVariables: %(name: Steve)\n);")]
    public sealed class InvokePlanOperation : InvokeScriptOperationBase
    {
        /// <summary>
        /// Both "Script" and the obsolete "Plan" bind to this property, so configurations written
        /// with Plan still set it.
        /// </summary>
        [Required]
        [ScriptAlias("Script")]
        [ScriptAlias("Plan", Obsolete = true)]
        [DisplayName("Script")]
        [SuggestableValue(typeof(PlanSuggestionProvider))]
        public string PlanName { get; set; }

        [ScriptAlias("AdditionalVariables")]
        [DisplayName("Additional variables")]
        [FieldEditMode(FieldEditMode.Multiline)]
        [Description("Specify variables to pass in to the script using a map. For example: %(var1: MyVariableValue, var2: @(list,of,items))")]
        public IDictionary<string, RuntimeValue> AdditionalVariables { get; set; }

        [ScriptAlias("CaptureOutputVariables")]
        [DisplayName("Capture output variables")]
        [Description("Specify variables to capture and set in the calling scope using a list. For example: @(filePath,errorMessage)")]
        public IEnumerable<string> CaptureOutputVariables { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // A null, empty or whitespace-only name ends the operation with an error before
            // GetPlanAsync is called.
            if (string.IsNullOrWhiteSpace(this.PlanName))
            {
                this.LogError("Missing required argument \"Script\".");
                return;
            }

            byte[] image = await this.GetPlanAsync(this.PlanName, context);
            // A null image ends the operation without any further message from this method.
            if (image == null) return;

            ScopedStatementBlock script;

            // The read-only stream lives only through compilation; the script runs after it is
            // disposed.
            using (var stream = new MemoryStream(image, false))
            {
                this.LogDebug("Processing script...");

                var output = Compiler.Compile(stream);
                // Error-level messages are logged as errors; all other levels are logged as
                // warnings.
                foreach (var error in output.Errors)
                    this.Log(error.Level == ScriptErrorLevel.Error ? MessageLevel.Error : MessageLevel.Warning, error.ToString());

                // A null Script means nothing can run; the logged messages above explain why and
                // this adds a summary.
                if (output.Script == null)
                {
                    this.LogError("Errors detected in script.");
                    return;
                }

                script = output.Script;
            }

            // Variable collections are passed unchanged and remain null when not configured.
            await this.ExecutePlanAsync(script, context, this.AdditionalVariables, this.CaptureOutputVariables);
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // For a configured Script of global::MyDeploy, the summary reads "Invoke script "
            // followed by global::MyDeploy highlighted.
            return new(
                new RichDescription(
                    "Invoke script ",
                    new Hilite(config[nameof(PlanName)])
                )
            );
        }
    }
}
