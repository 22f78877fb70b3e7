/*
 * Turns a PowerShell script into a pre/post script step and back. One constructor takes the text
 * directly and the other pulls it from an ActionStatement's "Text" argument. WriteTo emits a
 * "##AH:PowerShell" marker line followed by a PsExec statement that carries that same argument.
 */
using System.Collections.Generic;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines
{
    public sealed class PsExecStep : PrePostScript
    {
        public const string Header = "PowerShell";

        public PsExecStep(string powershell)
        {
            this.PsScript = powershell;
        }
        public PsExecStep(ActionStatement action)
        {
            // Reads the same "Text" key that WriteTo writes, so the two keys must stay the same.
            this.PsScript = action.Arguments["Text"];
        }

        public string PsScript { get; }

        public override void WriteTo(ScriptWriter writer)
        {
            writer.Write("##AH:" + Header);

            new ActionStatement(
                new QualifiedName("PsExec"),
                new Dictionary<string, string>
                {
                    ["Text"] = PsScript,
                }).Write(writer);
        }
        public override RichDescription GetDescription()
        {
            return new RichDescription(
                "Execute PowerShell starting with: ", this.PsScript
            );
        }
    }
}
