/*
 * Runs an operation chosen at run time by its script name. ExecuteAsync parses OperationName into
 * a qualified name, looks the type up through ExtensionsManager and creates an instance. It relays
 * that instance's log messages, maps the Arguments dictionary onto its properties, and awaits its
 * ExecuteAsync with this same context. A name that does not parse, or an operation that is not
 * found, is logged as an error and nothing runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.General;

/// <summary>
/// Invokes a specified operation by its script alias.
/// </summary>
[Undisclosed]
[Note("This operation should only be used when the specific operation type is unknown until runtime. " +
"If the operation's script alias is already known when writing the script, that operation should be used directly.")]
[Example(@"
Invoke-Operation
(
  Name: Send-Email,
  Arguments: %(To: $ToEmail, Subject: Important BuildMaster Email $AdditionalSubject, Text: This email was sent via the Invoke-Operation operation.)
);
")]
[ScriptAlias("Invoke-Operation")]
[DefaultProperty(nameof(OperationName))]
[DisplayName("Invoke Operation")]
[Description("Invokes a specified operation by its script alias.")]
public sealed class InvokeOperationOperation : ExecuteOperation
{
    /// <summary>
    /// Parsed into a namespace and a name. The example uses an unqualified name, Send-Email.
    /// </summary>
    [Required]
    [ScriptAlias("Name")]
    [DisplayName("Operation name")]
    [SuggestableValue(typeof(OperationNameSuggestionProvider))]
    public string? OperationName { get; set; }

    /// <summary>
    /// Each key names a property of the target operation, such as To, Subject and Text in the
    /// example.
    /// </summary>
    [ScriptAlias("Arguments")]
    [FieldEditMode(FieldEditMode.Multiline)]
    [PlaceholderText("No arguments")]
    public IDictionary<string, RuntimeValue>? Arguments { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // A null result is reported as a missing name.
        QualifiedName qualifiedName = QualifiedName.TryParse(this.OperationName);
        if (qualifiedName is null)
        {
            this.LogError("An operation name is required.");
            return;
        }

        this.LogInformation("Executing " + this.OperationName + " operation...");

        this.LogDebug("Finding operation...");
        // The lookup uses the namespace and name separately; a null type means no registered
        // operation matches.
        Type? operationType = ExtensionsManager.TryGetOperation(qualifiedName.Namespace, qualifiedName.Name);
        if (operationType is null)
        {
            this.LogError("The operation \"" + qualifiedName.FullName + "\" was not found.");
            return;
        }

        this.LogDebug("Loading operation...");
        // Created through its parameterless constructor, so properties hold their defaults until
        // the mapper sets them.
        var operation = (ExecuteOperation)Activator.CreateInstance(operationType);
        // Only the level and message are forwarded, so the nested operation's output appears as
        // this operation's log.
        operation.MessageLogged += (s,e) => this.Log(e.Level, e.Message);

        this.LogDebug("Setting property values...");
        // Null Arguments become an empty dictionary, so the target runs with every property at its
        // default.
        await ScriptPropertyMapper.SetNamedPropertiesAsync(operation, this.Arguments ?? new Dictionary<string, RuntimeValue>(), context);

        this.LogDebug("Executing operation...");
        // The same context is passed on, so the nested operation shares the cancellation token and
        // execution ids.
        await operation.ExecuteAsync(context);
        
        this.LogInformation("Operation executed.");
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        return new ExtendedRichDescription(
            new RichDescription(
                "Invoke ",
                new Hilite(config[nameof(OperationName)]),
                " Operation"
            )
        );
    }
}
