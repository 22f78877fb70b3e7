/*
 * Wraps one PowerShell instance that is bound to a pooled remote runspace. Disposing it disposes
 * the PowerShell object and hands the runspace and its host back to the pool to be reused, instead
 * of closing the runspace.
 */
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

namespace Privobex.Agents.PowerShell;

#pragma warning disable CA1849 // Call async methods when in an async method
internal sealed class AgentPowerShellSession : IDisposable
#pragma warning restore CA1849 // Call async methods when in an async method
{
    private readonly AgentSessionPool pool;
    private bool disposed;

    internal AgentPowerShellSession(System.Management.Automation.PowerShell powerShell, AgentSessionPool pool, PrivobexPSHost host)
    {
        this.PowerShell = powerShell;
        this.pool = pool;
        this.Host = host;
    }

    public System.Management.Automation.PowerShell PowerShell { get; }
    public PrivobexPSHost Host { get; }

    public void Dispose()
    {
        if (this.disposed == false)
        {
            // The runspace is read before the PowerShell object is disposed, so that it can still
            // be returned to the pool afterwards.
            var runspace = this.PowerShell.Runspace;
            this.PowerShell.Dispose();
            this.Host.RemoveEventHandlers();
            this.pool.ReleaseBasicRunspace(runspace, this.Host);
            this.disposed = true;
        }
    }
}
