/*
 * Leases servers to executions one at a time, grouped by role, and queues executions when none of
 * a role's servers is free. AcquireServerAsync returns an unheld server of the role, or one the
 * same execution already holds; otherwise it returns the task of a queued entry. ReleaseServer and
 * ReleaseAllForExecution drop holdings and then call NotifyWaiting, which gives freed servers to
 * queued entries and completes their tasks. The acquired map and the queue are shared state
 * guarded by syncLock. Server lists are re-read from the database on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Extensibility.Operations;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Execution.ServerAcquisitions
{
    /// <summary>
    /// Exception that occurs if there is an error releasing a server.
    /// </summary>
    public sealed class ServerReleaseException : Exception
    {
        /// <summary>
        /// The message is the server name in quotes followed by the given reason.
        /// </summary>
        public ServerReleaseException(string serverName, string reason)
            : base($"Server '{serverName}' release failed: " + reason)
        {
        }
    }

    public sealed class QueuedExecutionInfo
    {
        /// <summary>
        /// Only the first of completion, fault or cancellation takes effect, because every path
        /// uses a Try method; later calls are ignored.
        /// </summary>
        private TaskCompletionSource<ServerInfo> tcs = new TaskCompletionSource<ServerInfo>();

        public QueuedExecutionInfo(int executionId, string roleName, CancellationToken cancellationToken)
        {
            this.ExecutionId = executionId;
            this.RoleName = roleName;
            // Cancelling the token completes the task as cancelled, but the entry stays in the
            // manager's queue.
            cancellationToken.Register(this.SetCanceled);
        }

        public int ExecutionId { get; }
        /// <summary>The role the execution waits for a server of.</summary>
        public string RoleName { get; }
        public Task<ServerInfo> Task => this.tcs.Task;

        public void SetComplete(ServerInfo server)
        {
            // The result is set from a separate task, so continuations waiting on it are not run
            // synchronously by the caller, which here holds the manager's lock.
            System.Threading.Tasks.Task.Factory.StartNew(() => this.tcs.TrySetResult(server));
        }
        public void SetException(Exception ex)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => this.tcs.TrySetException(ex));
        }
        private void SetCanceled()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => this.tcs.TrySetCanceled());
        }
        public override string ToString()
        {
            return $"Exec: {this.ExecutionId}; Task: {this.tcs.Task.Status}";
        }
    }
    /// <summary>
    /// Basic information for a BuildMaster server.
    /// </summary>
    public sealed class ServerInfo : IEquatable<ServerInfo>
    {
        public int Id { get; }
        public string Name { get; }

        public ServerInfo(Data.Tables.Servers server)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));

            this.Id = server.Server_Id;
            this.Name = server.Server_Name;
        }

        /// <summary>
        /// Equality and hashing use only Id, so ServerInfo objects built from separate database
        /// reads match as dictionary keys; a null other gives false.
        /// </summary>
        public bool Equals(ServerInfo other) => this.Id == other?.Id;
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ServerInfo);
        }
        public override int GetHashCode() => this.Id;
    }

    /// <summary>
    /// The singleton manager for server acquisitions.
    /// </summary>
    public sealed class ServerAcquisitionManager
    {
        /// <summary>
        /// Maps each held server to the id of the execution holding it; an execution with no id is
        /// stored as 0.
        /// </summary>
        private Dictionary<ServerInfo, int> acquired = new Dictionary<ServerInfo, int>();
        /// <summary>
        /// List order is the order waiters are served in NotifyWaiting.
        /// </summary>
        private List<QueuedExecutionInfo> queued = new List<QueuedExecutionInfo>();
        private readonly object syncLock = new object();

        private static Lazy<ServerAcquisitionManager> instance = new Lazy<ServerAcquisitionManager>(() => new ServerAcquisitionManager());

        /// <summary>
        /// Singleton access to the dictionary.
        /// </summary>
        public static ServerAcquisitionManager Instance => instance.Value;

        public Task<ServerInfo> AcquireServerAsync(string roleName, IOperationExecutionContext context)
        {
            if (string.IsNullOrEmpty(roleName))
                throw new ArgumentNullException(nameof(roleName));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The database is read before taking the lock, so the lock is never held during this
            // query.
            var servers = GetServers(roleName);
            if (servers.Count == 0)
                throw new InvalidOperationException($"The '{roleName}' role contains no servers.");

            lock (this.syncLock)
            {
                foreach (var s in servers)
                {
                    int execId;
                    // Servers are checked in the order the query returns them, and the first
                    // unheld one is claimed.
                    if (!this.acquired.TryGetValue(s, out execId))
                    {
                        this.acquired[s] = context.ExecutionId.GetValueOrDefault();
                        return Task.FromResult(s);
                    }
                    // ExecutionId is nullable, so an execution without an id never matches here,
                    // even against a stored 0.
                    if (execId == context.ExecutionId)
                        return Task.FromResult(s);
                }

                // Matching is by execution id only. For example, if execution 7 is queued for role
                // A and then asks for role B, it gets role A's pending task.
                var queuedItem = this.queued.FirstOrDefault(q => q.ExecutionId == context.ExecutionId);
                if (queuedItem != null)
                    return queuedItem.Task;

                var newQueueItem = new QueuedExecutionInfo(context.ExecutionId.GetValueOrDefault(), roleName, context.CancellationToken);
                this.queued.Add(newQueueItem);
                return newQueueItem.Task;
            }
        }

        public bool ReleaseServer(string name, IOperationExecutionContext context)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The name is matched case-insensitively against all servers, not only those of one
            // role.
            var server = GetServers(null).FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

            if (server == null)
                throw new ServerReleaseException(name, "Server was not found in BuildMaster");

            lock (this.syncLock)
            {
                if (!acquired.ContainsKey(server))
                    throw new ServerReleaseException(
                        name, "Server was never acquired"
                    );

                // A null ExecutionId never equals the stored int, so such a context cannot
                // release.
                if (context.ExecutionId != this.acquired[server])
                    throw new ServerReleaseException(
                        name, "Server can only be released within the same execution that acquired it."
                    );

                this.acquired.Remove(server);

                // The freed server may go straight to a queued entry of any role that contains it.
                if (this.queued.Count > 0)
                    this.NotifyWaiting();

                // Reports whether any server is still held or any execution still waits.
                return this.acquired.Count > 0 || this.queued.Count > 0;
            }
        }

        public void LogAcquisitions(ILogger log)
        {
            lock (this.syncLock)
            {
                log.LogDebug("Acquired servers:");
                foreach (var a in this.acquired)
                {
                    log.LogDebug($"Server: {a.Key.Name}; ID={a.Key.Id}; ExecId: {a.Value}");
                }
                log.LogDebug("Queued servers:");
                foreach (var q in this.queued)
                {
                    log.LogDebug(q.ToString());
                }
            }
        }

        public bool ReleaseAllForExecution(int executionId)
        {
            lock (this.syncLock)
            {
                // Keys are collected first and removed afterwards, because a Dictionary cannot be
                // changed while it is being enumerated.
                var released = new List<ServerInfo>();
                foreach (var kv in this.acquired)
                {
                    if (kv.Value == executionId)
                        released.Add(kv.Key);
                }
                foreach (var r in released)
                    this.acquired.Remove(r);

                // The execution's queued entries are removed without completing their tasks.
                var lowered = new List<QueuedExecutionInfo>();
                foreach (var q in this.queued)
                {
                    if (q.ExecutionId == executionId)
                        lowered.Add(q);
                }
                foreach (var l in lowered)
                    this.queued.Remove(l);

                if (this.queued.Count > 0)
                    this.NotifyWaiting();

                // Same result as in ReleaseServer: true while anything is held or queued.
                return this.acquired.Count > 0 || this.queued.Count > 0;
            }
        }

        private void NotifyWaiting()
        {
            // If the system has no servers at all, every waiter is faulted and the queue is
            // emptied.
            var servers = GetServers(null);
            if (servers.Count == 0)
            {
                foreach (var q in this.queued)
                    q.SetException(new InvalidOperationException("There are no servers in the system."));

                this.queued.Clear();
                return;
            }

            var notified = new List<QueuedExecutionInfo>();
            // Waiters are served in the order they queued, and each gets at most one free server of
            // the role it waits for. Waiters left over when their role's free servers run out stay queued.
            foreach (var q in this.queued)
            {
                // Each waiter triggers its own database query for the servers of its role.
                foreach (var s in GetServers(q.RoleName))
                {
                    if (!this.acquired.ContainsKey(s))
                    {
                        // The server is marked held before the next waiter is checked, so two
                        // waiters in one pass never get the same server.
                        this.acquired[s] = q.ExecutionId;
                        notified.Add(q);
                        q.SetComplete(s);
                        break;
                    }
                }
            }

            // Served entries are removed after the loop because the list cannot change while it is
            // being enumerated.
            foreach (var n in notified)
                this.queued.Remove(n);
        }

        private static IList<ServerInfo> GetServers(string roleName)
        {
            // A null role selects every server; otherwise only the servers of the named role are
            // returned, each wrapped in a new ServerInfo.
            if (roleName == null)
                return new DB.Context(false).Servers_GetServers(false).Select(s => new ServerInfo(s)).ToList();
            else
                return new DB.Context(false).Servers_GetServersByRoleName(roleName).Select(s => new ServerInfo(s)).ToList();
        }
    }
}
