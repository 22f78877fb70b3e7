// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>A log message, as raised by <see cref="ILogger.MessageLogged"/> and written through <see cref="Logger"/>.</summary>
public class LogMessageEventArgs : EventArgs, IDetailedMessage
{
    public LogMessageEventArgs(MessageLevel level, string message)
        : this(level, message, null, null, null, null)
    {
    }

    public LogMessageEventArgs(MessageLevel level, string message, string category)
        : this(level, message, category, null, null, null)
    {
    }

    public LogMessageEventArgs(MessageLevel level, string message, string category, string details)
        : this(level, message, category, details, null, null)
    {
    }

    public LogMessageEventArgs(MessageLevel level, string message, string category, string details, object contextData)
        : this(level, message, category, details, contextData, null)
    {
    }

    public LogMessageEventArgs(MessageLevel level, string message, string category, string details, object contextData, Exception exception)
    {
        this.Level = level;
        this.Message = message;
        this.Category = category;
        this.Details = details;
        this.ContextData = contextData;
        this.Exception = exception;
    }

    public MessageLevel Level { get; }
    public string Message { get; }
    public string Category { get; }
    public string Details { get; }
    public object ContextData { get; }
    public Exception Exception { get; }

    public override string ToString() => this.Level + ": " + this.Message;
}
