/*
 * Keeps a queue of opened remote runspaces, each paired with its host. OpenSession takes a queued
 * runspace when one is free, and otherwise opens a new one against the same WSMan endpoint.
 * Disposed sessions return their runspace through ReleaseBasicRunspace, so the queue grows to the
 * highest number of sessions that were open at once.
 */
using System.Collections.Concurrent;
using System.Management.Automation.Runspaces;

namespace Privobex.Agents.PowerShell;

internal sealed class AgentSessionPool(
    Runspace initialRunspace,
    PrivobexPSHost host,
    PowerShellConnectionInfo connectionInfo
) : IDisposable
{
    private readonly PowerShellConnectionInfo connectionInfo = connectionInfo;
    private bool disposed;
    /// <summary>
    /// The queue starts with the runspace that Connect opened, so the first session needs no new
    /// connection.
    /// </summary>
    private readonly ConcurrentQueue<RunspaceInfo> runspaces = new([new RunspaceInfo(initialRunspace, host)]);

    public AgentPowerShellSession OpenSession()
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        var powerShell = System.Management.Automation.PowerShell.Create();

        // When the queue is empty, a fresh host and runspace are opened and attached to the
        // session.
        if (this.runspaces.TryDequeue(out var info))
        {
            powerShell.Runspace = info.Runspace;
            return new AgentPowerShellSession(powerShell, this, info.Host);
        }
        else
        {
            var host = new PrivobexPSHost();
            var runspace = RunspaceFactory.CreateRunspace(this.connectionInfo.WSManConnectionInfo, host: host);
            runspace.Open();
            powerShell.Runspace = runspace;
            return new AgentPowerShellSession(powerShell, this, host);
        }
    }

    public void ReleaseBasicRunspace(Runspace runspace, PrivobexPSHost host)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        this.runspaces.Enqueue(new RunspaceInfo(runspace, host));
    }

    public void Dispose()
    {
        if (!this.disposed)
        {
            // Only runspaces that are in the queue at this moment are disposed. Disposal errors
            // are swallowed so the loop moves on to the next runspace. A session released after
            // this point makes ReleaseBasicRunspace throw ObjectDisposedException.
            foreach (var info in this.runspaces)
            {
                try
                {
                    info.Runspace.Dispose();
                }
                catch
                {
                }
            }

            this.disposed = true;
        }
    }

    private sealed class RunspaceInfo(Runspace runspace, PrivobexPSHost host)
    {
        public Runspace Runspace { get; } = runspace;
        public PrivobexPSHost Host { get; } = host;
    }
}
