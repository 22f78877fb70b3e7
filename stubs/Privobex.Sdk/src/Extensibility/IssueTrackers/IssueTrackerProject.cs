// Replacement for the maker's SDK library: only the members this product calls.
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.IssueTrackers;

/// <summary>A project of an issue tracker, stored as a secure resource; the product syncs its issues.</summary>
public abstract class IssueTrackerProject : SecureResource, ILogSink, ILogger
{
    protected IssueTrackerProject()
    {
    }

    [Persistent]
    public string ProjectName { get; set; }
    [Persistent]
    public string Namespace { get; set; }
    /// <summary>Maps a release number to the tracker's version name; "$ReleaseNumber" when empty.</summary>
    [Persistent]
    public string SimpleVersionMappingExpression { get; set; }
    [Persistent]
    public DateTime? LastSync { get; set; }
    [Persistent]
    public string LastSyncError { get; set; }

    public event EventHandler<LogMessageEventArgs> MessageLogged;

    public abstract Task<IssuesQueryFilter> CreateQueryFilterAsync(IVariableEvaluationContext context);
    public abstract IAsyncEnumerable<IssueTrackerIssue> EnumerateIssuesAsync(IIssuesEnumerationContext context, CancellationToken cancellationToken = default);

    public virtual async IAsyncEnumerable<IssueTrackerVersion> EnumerateVersionsAsync(ICredentialResolutionContext context, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask.ConfigureAwait(false);
        yield break;
    }
    public virtual Task EnsureVersionAsync(IssueTrackerVersion version, ICredentialResolutionContext context, CancellationToken cancellationToken = default)
        => throw new NotSupportedException(this.GetType().Name + " does not manage versions.");
    public virtual Task TransitionIssuesAsync(string fromStatus, string toStatus, string comment, IIssuesEnumerationContext context, CancellationToken cancellationToken = default)
        => throw new NotSupportedException(this.GetType().Name + " does not transition issues.");

    public void Log(MessageLevel level, string message) => this.Log(new LogMessageEventArgs(level, message));
    public void Log(IMessage message)
    {
        if (message != null)
            this.MessageLogged?.Invoke(this, message as LogMessageEventArgs ?? new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    }
    public void LogDebug(string message) => this.Log(MessageLevel.Debug, message);
    public void LogInformation(string message) => this.Log(MessageLevel.Information, message);
    public void LogWarning(string message) => this.Log(MessageLevel.Warning, message);
    public void LogError(string message) => this.Log(MessageLevel.Error, message);
}
