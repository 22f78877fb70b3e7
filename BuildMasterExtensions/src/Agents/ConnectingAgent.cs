/*
 * Base for agents that reach their remote side through one lazily created, cached connection. A
 * semaphore guards the cached connection so concurrent callers share a single creation, and
 * service lookups go through that connection. A restart opens separate short-lived connections to
 * start it and to poll for completion, then drops the cached connection under the same lock so the
 * next request reconnects.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents;

public abstract class ConnectingAgent : BuildMasterAgent
{
    /// <summary>
    /// Allows one holder at a time and guards both creation in GetConnectionAsync and clearing in
    /// RestartAsync.
    /// </summary>
    private readonly SemaphoreSlim initLock = new(1, 1);

    private AgentConnection? connection;
    private bool disposed;

    private protected ConnectingAgent()
    {
    }

    public AgentConnection GetConnection()
    {
        // Blocks the calling thread until the async path completes; GetResult rethrows creation
        // errors without wrapping them.
        return this.GetConnectionAsync().AsTask().GetAwaiter().GetResult();
    }
    public async ValueTask<AgentConnection> GetConnectionAsync(CancellationToken cancellationToken = default)
    {
        await this.initLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Created only when nothing is cached; if creation throws, the field stays null and
            // the next call tries again.
            this.connection ??= await this.CreateConnectionAsync(connect: true, cancellationToken).ConfigureAwait(false);
            return this.connection;
        }
        finally
        {
            this.initLock.Release();
        }
    }

    protected abstract ValueTask<AgentConnection> CreateConnectionAsync(bool connect, CancellationToken cancellationToken);

    protected override object? GetAgentServiceInternal(Type service) => this.GetAgentServiceInternalAsync(service).GetAwaiter().GetResult();
    protected override async ValueTask<object?> GetAgentServiceInternalAsync(Type service)
    {
        var connection = await this.GetConnectionAsync().ConfigureAwait(false);

        return await connection.TryGetServiceAsync(service).ConfigureAwait(false);
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes a second Dispose do nothing.
        if (disposing && !this.disposed)
        {
            this.connection?.Dispose();
            this.connection = null;
            this.disposed = true;
        }
    }

    internal async Task RestartAsync(TimeSpan gracePeriod, TimeSpan minimumDelay, CancellationToken cancellationToken)
    {
        var connection = await this.CreateConnectionAsync(true, cancellationToken);
        try
        {
            await connection.InitiateRestartAsync(gracePeriod, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            connection.Dispose();
        }

        await Task.Delay(minimumDelay, cancellationToken).ConfigureAwait(false);

        while (true)
        {
            // Polling connections are created with connect set to false; continue still runs the
            // finally below, so each one is disposed.
            connection = await this.CreateConnectionAsync(false, cancellationToken);
            try
            {
                if (!await connection.IsFinishedRestartingAsync(cancellationToken).ConfigureAwait(false))
                    continue;

                await this.initLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    try
                    {
                        // Errors from disposing the old connection are ignored so the field is
                        // still cleared.
                        this.connection?.Dispose();
                    }
                    catch
                    {
                    }
                    this.connection = null;
                }
                finally
                {
                    this.initLock.Release();
                }

                break;
            }
            finally
            {
                connection.Dispose();
            }
        }
    }
}
