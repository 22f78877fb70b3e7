/*
 * Turns deployment step scripts into typed step objects and back into script text. Parse compiles
 * the text, then picks a step type from the first additional header the compiler reports. ToString
 * renders any step through its WriteTo override, and the pre/post conversion helpers build on that
 * text.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data.Pipelines;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.BuildMaster.Pipelines
{
    public abstract class PrePostScript
    {
        public abstract void WriteTo(ScriptWriter writer);
        public abstract RichDescription GetDescription();

        /// <summary>
        /// Any compiler error fails the parse with the first error in the message. Known headers
        /// cast the first compiled statement to the shape their step type takes. Text with no
        /// recognised header is kept verbatim as a custom step rather than rebuilt from the
        /// compiled form.
        /// </summary>
        public static PrePostScript Parse(string script)
        {
            var processorOut = Compiler.CompileText(script);

            if (processorOut.Errors.Any())
                throw new ArgumentException("Invalid pre/post-deployment step: " + processorOut.Errors.First()?.ToString(), nameof(script));

            switch (processorOut.AdditionalHeaders.FirstOrDefault())
            {
                case "Email":
                    return new SendEmailStep((ActionStatement)processorOut.Script.Statements[0]);
                case "SetVariable":
                    return new SetVariableStep((AssignVariableStatement)processorOut.Script.Statements[0]);
                case "PowerShell":
                    return new PsExecStep((ActionStatement)processorOut.Script.Statements[0]);
                default:
                    return new CustomOtterScriptStep(script);
            }
        }

        public string ToPreDeploymentStep() => this.ToString();
        public PipelinePostDeploymentStep ToPostDeploymentStep(bool runOnFailure) => new PipelinePostDeploymentStep { Script = this.ToString(), RunOnFail = runOnFailure };
        /// <summary>
        /// Writes the step into an in-memory text writer through a ScriptWriter and returns the
        /// result. Both conversion helpers above depend on this text.
        /// </summary>
        public override string ToString()
        {
            using (var writer = new System.IO.StringWriter())
            {
                var scriptWriter = new ScriptWriter(writer);
                this.WriteTo(scriptWriter);
                return writer.ToString();
            }
        }
    }
}
