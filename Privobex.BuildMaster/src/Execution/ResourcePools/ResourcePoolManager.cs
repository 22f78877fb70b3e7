/*
 * Process-wide registry of resource pools: one ResourcePoolInfo per role name, with names compared
 * case-insensitively and a null or empty name meaning all servers. A pool is created on its first
 * acquire and is dropped once a release leaves it with no held servers and no waiters. Pool
 * lookup, creation and removal all happen under a lock on Acquisitions, so they never interleave.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Execution.ResourcePools
{
    public sealed class ResourcePoolManager
    {
        /// <summary>
        /// Created on first access to Instance; the private constructor keeps it the only instance.
        /// </summary>
        private static readonly Lazy<ResourcePoolManager> instance = new(() => new ResourcePoolManager());
        /// <summary>
        /// Keyed by role name with OrdinalIgnoreCase, so "Web" and "web" share one pool; the list
        /// also serves as the lock object.
        /// </summary>
        private SortedList<string, ResourcePoolInfo> Acquisitions = new(StringComparer.OrdinalIgnoreCase);

        private ResourcePoolManager()
        {
        }

        public static ResourcePoolManager Instance => instance.Value;

        /// <summary>
        /// Pauses asynchronously until a resoure is available in the resource pool.
        /// </summary>
        /// <param name="roleName">The name of the server role in which to acquire a server, or empty for all servers.</param>
        /// <returns>Task that can be awaited until a server is acquired.</returns>
        public Task<ServerInfo> AcquireServerAsync(string roleName, IOperationExecutionContext context, bool doNotShare = false)
        {
            // Null and empty both map to the global pool's key.
            roleName ??= string.Empty;

            lock (this.Acquisitions)
            {
                var pool = this.Acquisitions.GetValueOrDefault(roleName);
                if (pool == null)
                {
                    pool = new ResourcePoolInfo(roleName);
                    this.Acquisitions.Add(roleName, pool);
                }

                // Called while still holding the manager lock, so a concurrent release cannot
                // remove the pool between lookup and acquire; the pool's server query also runs
                // under this lock.
                return pool.AcquireAsync(context, doNotShare);
            }
        }
        /// <summary>
        /// Releases the specified server from acquired resources. Throws a ServerReleaseException when the server is unknown or the role has no acquisitions.
        /// </summary>
        public void ReleaseServer(string serverName, string roleName, IOperationExecutionContext context)
        {
            roleName ??= string.Empty;

            if (string.IsNullOrEmpty(serverName))
                throw new ArgumentNullException(nameof(serverName));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // Look up the server in the database server list
            var dbServer = DB.Context.Default.Servers_GetServers(YNIndicator.No).FirstOrDefault(s => string.Equals(s.Server_Name, serverName, StringComparison.OrdinalIgnoreCase));
            if (dbServer == null)
                throw new ServerReleaseException(serverName, "Server was not found in BuildMaster");

            var server = new ServerInfo(dbServer);
            lock (this.Acquisitions)
            {
                if (this.Acquisitions.TryGetValue(roleName, out var pool))
                {
                    // Frees the server whichever execution holds it; a server that isn't held
                    // raises no error, only an unknown role does.
                    if (!pool.Release(server))
                        this.Acquisitions.Remove(roleName);
                }
                else
                {
                    throw new ServerReleaseException(serverName, "There are no acquisitions for the specified role " + AH.CoalesceString(roleName, "(global)"));
                }
            }
        }
        /// <summary>
        /// Frees everything one execution holds or waits for across all roles, then drops the pools
        /// left idle.
        /// </summary>
        public void ReleaseAllForExecution(int executionId)
        {
            lock (this.Acquisitions)
            {
                // Names are collected first because removing from the list while enumerating its
                // Values throws.
                var removedRoleNames = new List<string>();
                foreach (var pool in this.Acquisitions.Values)
                {
                    if (!pool.Release(executionId))
                        removedRoleNames.Add(pool.RoleName);
                }

                foreach (var roleName in removedRoleNames)
                    this.Acquisitions.Remove(roleName);
            }
        }

        /// <summary>
        /// Returns a copy ordered by server Id, so later pool changes don't alter it; an unknown
        /// role yields an empty list.
        /// </summary>
        public IReadOnlyList<ServerInfo> GetAcquisitionsForRole(string roleName)
        {
            lock (this.Acquisitions)
            {
                var pool = this.Acquisitions.GetValueOrDefault(roleName ?? string.Empty);
                return pool == null
                    ? Array.Empty<ServerInfo>()
                    : pool.Acquired.Keys.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Null when the role has no pool or the task is no longer waiting, for example because it
        /// already received a server.
        /// </summary>
        public int? GetPositionInQueue(string roleName, Task<ServerInfo> task)
        {
            lock (this.Acquisitions)
            {
                var pool = this.Acquisitions.GetValueOrDefault(roleName ?? string.Empty);
                return pool?.GetPositionInQueue(task);
            }
        }

        /// <summary>
        /// Writes one debug block per role: its held servers with the holding execution id, then
        /// the waiter count and each waiter.
        /// </summary>
        public void LogAcquisitions(ILogSink log)
        {
            lock (this.Acquisitions)
            {
                log.LogDebug("Total acquisitions: " + this.Acquisitions.Count);
                foreach (var roleInfo in this.Acquisitions)
                {
                    log.LogDebug("Role: " + AH.CoalesceString(roleInfo.Key, "(global)"));
                    log.LogDebug("\tAcquired servers:");
                    foreach (var serverInfo in roleInfo.Value.Acquired)
                        log.LogDebug($"\t - Server: {serverInfo.Key.Name}; ID={serverInfo.Key.Id}; ExecId: {serverInfo.Value}");
                    log.LogDebug("\tQueued count: " + roleInfo.Value.Queued.Count);
                    foreach (var queued in roleInfo.Value.Queued)
                        log.LogDebug("\t - " + queued.ToString());
                }
            }
        }
    }
}
