/*
 * Base for listeners that run as one execution-engine statement rather than by overriding
 * EventOccurredAsync. FromOtterScript compiles script text and reads the first additional header
 * to choose the listener type, then fills that listener's properties from the script's first
 * statement. Recognized headers map to archive, email, variable or PowerShell listeners; any other
 * header, or none, yields an OsExecEventListener that keeps the whole text. ToOtterScript goes the
 * other way for four listener kinds and returns the step text these headers are read from.
 */
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.BuildMaster.Pipelines.Events;

public abstract class RunStatementEventListener : PipelineEventListener
{
    public abstract Statement ToStatement();

    /// <summary>The step script FromOtterScript reads back into the listener; null for a listener of no step's kind.</summary>
    internal static string? ToOtterScript(PipelineEventListener listener) => listener switch
    {
        SendEmailEventListener e => new SendEmailStep(e.To, e.Subject, e.Body).ToString(),
        SetVariableEventListener v => new SetVariableStep(v.Name, v.Value).ToString(),
        PsExecEventListener p => new PsExecStep(p.PsScript).ToString(),
        OsExecEventListener o => o.OtterScript,
        _ => null
    };

    internal static RunStatementEventListener FromOtterScript(string script)
    {
        // Scripts that fail to compile are rejected, and the message carries only the first error.
        var output = Compiler.CompileText(script);
        if (output.Script == null)
            throw new ArgumentException("Invalid pipeline event script: " + output.Errors.First()?.ToString(), nameof(script));
        // Only the first header decides the type; any later headers are ignored.
        var header = output.AdditionalHeaders.FirstOrDefault<string>();
        // The same first statement is cast both ways, and at most one of these two results is
        // non-null for any given statement.
        var action = output.Script.Statements.FirstOrDefault<Statement>() as ActionStatement;
        var assignment = output.Script.Statements.FirstOrDefault<Statement>() as AssignVariableStatement;
        RunStatementEventListener listener;
        switch (header)
        {
            case "PGArchive":
                {
                    var archiveListener = new ArchiveProGetReleaseEventListener();
                    var actionName = action?.ActionName?.Name;
                    // Either promote action name sets Promote; any other action name, or no
                    // action, leaves it false.
                    archiveListener.Promote = actionName == "Promote-ProjectRelease" || actionName == "Promote-ProjectBuild";
                    archiveListener.BuildStage = action?.Arguments["BuildStage"];
                    listener = archiveListener;
                    break;
                }
            case "Email":
                {
                    var sendEmailEventListener = new SendEmailEventListener();
                    // When the first statement is not an action, these properties stay null
                    // instead of throwing.
                    sendEmailEventListener.To = action?.Arguments["To"];
                    sendEmailEventListener.Subject = action?.Arguments["Subject"];
                    sendEmailEventListener.Body = action?.Arguments["Body"];
                    listener = sendEmailEventListener;
                    break;
                }
            case "SetVariable":
                {
                    var variableEventListener = new SetVariableEventListener();
                    // SetVariable reads only the assignment form, so a first statement that is an
                    // action leaves Name and Value null.
                    variableEventListener.Name = assignment?.VariableName?.Name;
                    variableEventListener.Value = assignment?.VariableValue;
                    listener = variableEventListener;
                    break;
                }
            case "PowerShell":
                {
                    var psExecEventListener = new PsExecEventListener();
                    psExecEventListener.PsScript = action?.Arguments["Text"];
                    listener = psExecEventListener;
                    break;
                }
            default:
                // The fallback stores the original text, headers included, so no information is
                // lost.
                listener = new OsExecEventListener()
                {
                    OtterScript = script
                };
                break;
        }
        return listener;
    }
}
