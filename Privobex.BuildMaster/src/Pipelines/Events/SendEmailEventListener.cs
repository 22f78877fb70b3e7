/*
 * Holds an email's recipients, subject and body and turns them into one action statement when the
 * listener runs as a statement.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines.Events;

/// <summary>
/// Sends mail through a Send-Email statement.
/// </summary>
[DisplayName("Send an email")]
[Description("sends an email to the specified addresses with the specified priority, subject, and body")]
public sealed class SendEmailEventListener : RunStatementEventListener
{
    /// <summary>
    /// Passed unchanged as the To argument; NotNull on the getter is only an annotation, so an
    /// unset value still goes in as null.
    /// </summary>
    public string? To { [return: NotNull] get; set; }

    /// <summary>
    /// Stored under its own property name, Subject, in the statement arguments.
    /// </summary>
    public string? Subject { [return: NotNull] get; set; }

    /// <summary>
    /// Left out of the description, so listeners that differ only in body read the same.
    /// </summary>
    public string? Body { [return: NotNull] get; set; }

    /// <summary>
    /// The Body property is passed under the "Text" key. FromOtterScript reads "Text" back into
    /// Body.
    /// </summary>
    public override Statement ToStatement() => new ActionStatement(new QualifiedName("Send-Email"), new Dictionary<string, string>()
    {
        {
            "To",
            this.To
        },
        {
            nameof (Subject),
            this.Subject
        },
        {
            "Text",
            this.Body
        }
    });

    /// <summary>
    /// The short text is fixed, and ToString uses it, so every instance prints as "Send Email".
    /// </summary>
    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Send Email"), new RichDescription("to ", new Hilite(this.To), " with subject ", new Hilite(this.Subject)));
}
