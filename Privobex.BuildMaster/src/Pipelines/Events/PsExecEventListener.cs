/*
 * Runs PowerShell as a listener: PsScript is passed as the Text argument of a PsExec action, and
 * the description shows that script text.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines.Events
{
  [Undisclosed]
  public sealed class PsExecEventListener : RunStatementEventListener
  {
    public string PsScript { [return: NotNull] get; set; }

    /// <summary>
    /// The argument key is "Text", the same key FromOtterScript reads back for PowerShell scripts.
    /// </summary>
    public override Statement ToStatement() => new ActionStatement(new QualifiedName("PsExec"), new Dictionary<string, string>()
    {
      {
        "Text",
        this.PsScript
      }
    });

    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Execute PowerShell starting with: ", this.PsScript));
  }
}
