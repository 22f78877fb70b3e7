/*
 * Shares the servers of one role among executions. Acquired records which execution holds each
 * server, and Queued lists the executions waiting for one, in arrival order. AcquireAsync either
 * returns a free server at once as a completed task or appends a waiter. The Release overloads
 * free servers and then call NotifyWaiting, which hands the newly free servers to waiters. Methods
 * here change both collections only under syncLock, and the role's server list is reread from the
 * database on each acquire and each notify.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Execution.ResourcePools
{
    internal sealed class ResourcePoolInfo
    {
        /// <summary>
        /// Guards Acquired and Queued; the manager calls in while holding its own lock, and nothing
        /// here takes the manager's lock.
        /// </summary>
        private readonly object syncLock = new();

        public ResourcePoolInfo(string roleName)
        {
            this.RoleName = roleName;
        }

        public string RoleName { get; }
        /// <summary>
        /// Ordered by server Id through ServerInfo.CompareTo; each value is the holding execution's
        /// id, with a null ExecutionId stored as 0.
        /// </summary>
        public SortedList<ServerInfo, int> Acquired { get; } = [];
        /// <summary>
        /// Waiting executions in arrival order; NotifyWaiting serves them front to back.
        /// </summary>
        public List<QueuedExecutionInfo> Queued { get; } = [];

        public Task<ServerInfo> AcquireAsync(IOperationExecutionContext context, bool doNotShare = false)
        {
            // Queried before the lock is taken, so an empty role throws directly from this call
            // rather than through the returned task.
            var roleServers = GetServers(this.RoleName);
            if (roleServers.Count == 0)
                throw new InvalidOperationException("The specified server pool has no servers.");

            lock (this.syncLock)
            {
                // Immediately acquire if server is free
                foreach (var server in roleServers)
                {
                    // Servers are tried in the order the database returns them. A server held by
                    // the same execution is reused unless doNotShare is set; a null ExecutionId
                    // never matches, because the stored 0 is compared with null.
                    if (this.Acquired.TryGetValue(server, out int execId))
                    {
                        // Same server can only be acquired more than once by the same operation execution
                        if (!doNotShare && execId == context.ExecutionId)
                            return Task.FromResult(server);
                    }
                    else
                    {
                        this.Acquired[server] = context.ExecutionId.GetValueOrDefault();
                        return Task.FromResult(server);
                    }
                }

                // If the same operation execution is waiting on a free server, allow it to share while queued
                if (!doNotShare)
                {
                    // Returning the existing waiter's task means both callers complete with the
                    // same server once it is handed out.
                    foreach (var queuedInfo in this.Queued)
                    {
                        if (queuedInfo.ExecutionId == context.ExecutionId)
                            return queuedInfo.Task;
                    }
                }

                // Get in line
                var info = new QueuedExecutionInfo(context.ExecutionId.GetValueOrDefault(), context.CancellationToken);
                // Appended at the end, so this task's queue position equals the number of waiters
                // ahead of it.
                this.Queued.Add(info);
                return info.Task;
            }
        }

        /// <summary>
        /// Frees every server the execution holds and drops its waiters, then offers freed servers
        /// to the rest of the queue. Returns false when the pool holds and awaits nothing, which
        /// the manager uses to discard the pool.
        /// </summary>
        public bool Release(int executionId)
        {
            lock (this.syncLock)
            {
                // Matches are gathered first because removing from a SortedList while enumerating
                // it throws.
                var acquiredServers = new List<ServerInfo>();
                foreach (var e in this.Acquired)
                {
                    if (e.Value == executionId)
                        acquiredServers.Add(e.Key);
                }
                foreach (var server in acquiredServers)
                    this.Acquired.Remove(server);

                var queuedExecutions = new List<QueuedExecutionInfo>();
                foreach (var queuedInfo in this.Queued)
                {
                    if (queuedInfo.ExecutionId == executionId)
                        queuedExecutions.Add(queuedInfo);
                }
                foreach (var queuedInfo in queuedExecutions)
                    this.Queued.Remove(queuedInfo);

                if (this.Queued.Count > 0)
                    this.NotifyWaiting();

                return this.Acquired.Count > 0 || this.Queued.Count > 0;
            }
        }
        /// <summary>
        /// Frees the server whichever execution holds it; matching is by Id, so a ServerInfo built
        /// from a fresh database row works. Releasing a server that isn't held still notifies
        /// waiters.
        /// </summary>
        public bool Release(ServerInfo server)
        {
            lock (this.syncLock)
            {
                if (this.Acquired.TryGetValue(server, out _))
                    this.Acquired.Remove(server);

                if (this.Queued.Count > 0)
                    this.NotifyWaiting();

                return this.Acquired.Count > 0 || this.Queued.Count > 0;
            }
        }

        /// <summary>
        /// Runs under syncLock from both Release overloads. Example: servers 1, 2 and 3 with 1
        /// held, and waiters X, Y, Z in order: X gets 2, Y gets 3, Z stays queued.
        /// </summary>
        private void NotifyWaiting()
        {
            var roleServers = GetServers(this.RoleName);
            if (roleServers.Count == 0)
            {
                // With no servers left in the role, every waiter's task fails and the queue is
                // cleared.
                foreach (var queuedInfo in this.Queued)
                    queuedInfo.SetException(new InvalidOperationException("The specified server pool has no servers."));
                this.Queued.Clear();
                return;
            }

            var allocated = new List<QueuedExecutionInfo>();
            foreach (var queuedInfo in this.Queued)
            {
                // Each waiter takes the first unheld server in database order; marking it in
                // Acquired at once keeps later waiters from receiving the same server.
                foreach (var server in roleServers)
                {
                    if (!this.Acquired.ContainsKey(server))
                    {
                        this.Acquired[server] = queuedInfo.ExecutionId;
                        allocated.Add(queuedInfo);
                        queuedInfo.SetComplete(server);
                        break;
                    }
                }
            }
            // Removed after the loop, since changing Queued while enumerating it throws.
            foreach (var queuedInfo in allocated)
                this.Queued.Remove(queuedInfo);
        }
        internal int? GetPositionInQueue(Task<ServerInfo> task)
        {
            lock (this.syncLock)
            {
                // FindIndex gives the zero-based queue position, or -1 once the task is no longer
                // queued.
                return AH.NullIf(this.Queued.FindIndex(q => q.Task == task), -1);
            }
        }

        private static IList<ServerInfo> GetServers(string roleName)
        {
            // Each call builds new ServerInfo objects from the database; they match entries in
            // Acquired through Id equality.
            return string.IsNullOrEmpty(roleName)
                // Get all non-inactive servers (consistent with GetRoledServerByRoleName)
                ? DB.Context.Default.Servers_GetServers(YNIndicator.No).Select(s => new ServerInfo(s)).ToList()
                : DB.Context.Default.Servers_GetServersByRoleName(roleName).Select(s => new ServerInfo(s)).ToList();
        }
    }
}
