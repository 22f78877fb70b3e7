// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>A connection to a database server (the product persists its configuration).</summary>
public abstract class DatabaseConnection : ILogSink, ILogger, IDisposable
{
    protected DatabaseConnection()
    {
    }

    [Persistent(Encrypted = true)]
    public string ConnectionString { get; set; }
    public bool VerboseLogging { get; set; }

    public event EventHandler<LogMessageEventArgs> MessageLogged;

    public abstract Task ExecuteQueryAsync(string query, CancellationToken cancellationToken);
    public virtual RichDescription GetDescription() => new RichDescription(this.GetType().Name);

    public void Log(MessageLevel level, string message) => this.Log(new LogMessageEventArgs(level, message));
    public void Log(IMessage message)
    {
        if (message == null || (message.Level == MessageLevel.Debug && !this.VerboseLogging))
            return;
        this.MessageLogged?.Invoke(this, message as LogMessageEventArgs ?? new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    }
    public void LogDebug(string message) => this.Log(MessageLevel.Debug, message);
    public void LogInformation(string message) => this.Log(MessageLevel.Information, message);
    public void LogWarning(string message) => this.Log(MessageLevel.Warning, message);
    public void LogError(string message) => this.Log(MessageLevel.Error, message);

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
    }
}
