/*
 * Sets a variable when the event fires. BuildVariable chooses the form of the statement: an action
 * that stores a persistent build variable, or a plain assignment that overrides a runtime variable
 * for the run. The description shows both name and value.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Set variable value")]
[Description("creates or updates a build variable, or sets a temporary variable")]
public sealed class SetVariableEventListener : RunStatementEventListener
{
    /// <summary>
    /// It defaults to true, so a listener created without setting this flag writes a build
    /// variable.
    /// </summary>
    public bool BuildVariable { get; set; } = true;

    public string? Name { [return: NotNull] get; set; }

    public string? Value { [return: NotNull] get; set; }

    /// <summary>
    /// In the assignment branch Name must parse as a runtime variable name, while the action branch
    /// passes Name unparsed as the Variable argument.
    /// </summary>
    public override Statement ToStatement() => !this.BuildVariable ? new AssignVariableStatement(RuntimeVariableName.Parse(this.Name), this.Value, VariableAssignmentMode.Override) : new ActionStatement(new QualifiedName("Set-BuildVariable"),
        new Dictionary<string, string>()
        {
            {
                "Variable",
                this.Name
            },
            {
                nameof (Value),
                this.Value
            }
        });

    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Set $", new Hilite(this.Name), "=", new Hilite(this.Value)));
}
