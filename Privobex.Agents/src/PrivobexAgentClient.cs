using System.Reflection;
using Privobex.Agents.Commands;
using Privobex.Agents.Connections;

namespace Privobex.Agents;

/// <summary>
/// Client of an agent service (one <see cref="AgentType"/>) on a Privobex agent host, reached by
/// dialling out (push) or through a <see cref="PrivobexPullAgentServer"/>. Jobs, method calls,
/// processes and file operations run on the agent.
/// </summary>
public sealed class PrivobexAgentClient : PrivobexAgentClientBase, IRemoteJobExecuter, IRemoteProcessExecuter, IRemoteMethodExecuter
{
    public PrivobexAgentClient(AgentType agentType, AgentEndpoint endpoint, string instanceId = null)
        : base(agentType, endpoint, instanceId, new PushConnectionFactory())
    {
    }
    internal PrivobexAgentClient(AgentType agentType, AgentEndpoint endpoint, PrivobexPullAgentServer pullServer)
        : base(agentType, endpoint, null, pullServer)
    {
    }

    /// <summary>
    /// Runs a job on the agent. Cancelling cancels the job there, and the call ends, cancelled, once
    /// the agent has ended the job.
    /// </summary>
    public async Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
    {
        if (job == null)
            throw new ArgumentNullException(nameof(job));

        var command = new ExecuteJobCommand(job) { Id = Guid.NewGuid() };
        var reply = this.ExecuteCommandAsync(command, CancellationToken.None);
        using (cancellationToken.Register(() => _ = this.PostCommandAsync(new CancelJobCommand { JobId = command.Id.Value }).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted)))
        {
            try
            {
                return await reply.ConfigureAwait(false);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }
    }
    /// <summary>
    /// Calls a method on the agent (awaiting it there when it returns a task) and returns its result;
    /// the target and arguments travel in the agent protocol's binary serialization.
    /// </summary>
    Task<object> IRemoteMethodExecuter.InvokeMethodAsync(MethodBase method, object instance, object[] parameters) => this.InvokeMethodAsync(method, instance, parameters);
    public Task<object> InvokeMethodAsync(MethodBase method, object instance, object[] arguments, CancellationToken cancellationToken = default)
    {
        if (method == null)
            throw new ArgumentNullException(nameof(method));

        return this.ExecuteJobAsync(new RemoteMethodJob(method, instance, arguments), cancellationToken);
    }
    /// <summary>Gets the agent's file system.</summary>
    public async Task<IFileOperationsExecuter> GetFileOperationsExecuterAsync(CancellationToken cancellationToken = default)
    {
        return await RemoteFileOperationsExecuter.CreateAsync(this, cancellationToken).ConfigureAwait(false);
    }
    /// <summary>Creates a process that runs on the agent once started.</summary>
    public IRemoteProcess CreateProcess(RemoteProcessStartInfo startInfo)
    {
        if (startInfo == null)
            throw new ArgumentNullException(nameof(startInfo));

        return new RemoteJobProcess(this, startInfo);
    }
    public async Task<string> GetEnvironmentVariableValueAsync(string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        return (string)await this.InvokeMethodAsync(typeof(Environment).GetMethod(nameof(Environment.GetEnvironmentVariable), [typeof(string)]), null, [name]).ConfigureAwait(false);
    }
}
