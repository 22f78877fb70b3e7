/*
 * Serves agent requests in-process on the server. Service lookups come from a fixed type switch
 * that returns a new file or job executer, or this connection itself for method and process
 * execution. Those in turn run reflection calls, start local processes and read environment
 * variables directly, while restart requests are refused.
 */
using System.Reflection;
using Privobex.Agents;
using Privobex.BuildMaster.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents.Local;

internal sealed class LocalAgentConnection : AgentConnection, IRemoteMethodExecuter, IRemoteProcessExecuter
{
    public override string Endpoint => "local";

    protected override ValueTask<object?> TryGetServiceInternalAsync(Type serviceType)
    {
        return new ValueTask<object?>(this.GetService(serviceType));
    }
    protected internal override Task InitiateRestartAsync(TimeSpan gracePeriod, CancellationToken cancellationToken)
    {
        throw new NotSupportedException("Local agents cannot be restarted.");
    }
    protected internal override ValueTask<bool> IsFinishedRestartingAsync(CancellationToken cancellationToken)
    {
        throw new NotSupportedException("Local agents cannot be restarted.");
    }

    private object? GetService(Type t)
    {
        // Unknown service types yield null instead of throwing, and file and job executers are
        // created fresh on each request.
        if (t == typeof(IFileOperationsExecuter))
            return new BuildMasterLocalFileOperationsExecuter();
        else if (t == typeof(IRemoteJobExecuter))
            return new LocalJobExecuter();
        else if (t == typeof(IRemoteMethodExecuter))
            return this;
        else if (t == typeof(IRemoteProcessExecuter))
            return this;
        else
            return null;
    }
    Task<object?> IRemoteMethodExecuter.InvokeMethodAsync(MethodBase method, object? instance, object?[]? parameters)
    {
        try
        {
            return Task.FromResult(method.Invoke(instance, parameters));
        }
        catch (TargetInvocationException ex)
        {
            // Unwrapping the reflection wrapper lets callers see the invoked method's own
            // exception type.
            throw ex.InnerException!;
        }
    }
    IRemoteProcess IRemoteProcessExecuter.CreateProcess(RemoteProcessStartInfo startInfo)
    {
        return new LocalProcess(startInfo);
    }
    Task<string?> IRemoteProcessExecuter.GetEnvironmentVariableValueAsync(string name)
    {
        // An empty name is rejected too, though it raises ArgumentNullException.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException("name");

        return Task.FromResult(Environment.GetEnvironmentVariable(name));
    }
}
