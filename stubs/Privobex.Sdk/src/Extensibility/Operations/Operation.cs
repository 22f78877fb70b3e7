// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Diagnostics;
using Privobex.Documentation;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Base of every plan operation. Its script arguments are the public properties marked [ScriptAlias]
/// (the host sets them from the plan statement); what it logs is raised through <see cref="MessageLogged"/>.
/// </summary>
public abstract class Operation : ILogSink, ILogger
{
    protected Operation()
    {
    }

    public event EventHandler<LogMessageEventArgs> MessageLogged;

    /// <summary>Progress of a running operation for the execution page; null when it reports none.</summary>
    public virtual OperationProgress GetProgress() => null;

    /// <summary>Describes the operation as configured (plan editor, execution page); null uses the default description.</summary>
    protected virtual ExtendedRichDescription GetDescription(IOperationConfiguration config) => null;

    public void Log(MessageLevel level, string message) => this.Log(new LogMessageEventArgs(level, message));
    public void Log(IMessage message)
    {
        if (message == null)
            return;
        var args = message as LogMessageEventArgs ?? new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData);
        this.OnMessageLogged(args);
    }
    public void LogDebug(string message) => this.Log(MessageLevel.Debug, message);
    public void LogInformation(string message) => this.Log(MessageLevel.Information, message);
    public void LogWarning(string message) => this.Log(MessageLevel.Warning, message);
    public void LogError(string message) => this.Log(MessageLevel.Error, message);
    public void LogError(string message, Exception exception) => this.Log(new LogMessageEventArgs(MessageLevel.Error, message, null, exception?.ToString(), null, exception));

    protected virtual void OnMessageLogged(LogMessageEventArgs e) => this.MessageLogged?.Invoke(this, e);
}
