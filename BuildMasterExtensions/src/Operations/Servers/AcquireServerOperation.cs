/*
 * Acquires a server from a role-based resource pool and publishes its name in an output variable.
 * ExecuteAsync asks the ResourcePoolManager singleton for a server and keeps the returned task in
 * a field before awaiting it. GetProgress passes that same task to the manager to get the queue
 * position, so progress can be shown while the acquisition waits. DoNotShare is passed through to
 * the manager, and the verbose flag dumps the manager's acquisitions before and after.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.BuildMaster.Execution.ResourcePools;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Servers
{
    [DisplayName("Acquire Server")]
    [Description("Acquires a server from a resource pool defined by a server role. This operation is affected by execution priority.")]
    [ScriptAlias("Acquire-Server")]
    [Tag("servers")]
    [Example(@"
# acquires a server associated with the build-servers role
Acquire-Server( 
   Role: build-servers,
   ServerName => $AcquiredServerName
);

for server $AcquiredServerName
{
    Log-Information Acquired server: $ServerName;
}
")]
    public sealed class AcquireServerOperation : ExecuteOperation
    {
        /// <summary>
        /// Pending acquisition shared with GetProgress; it stays null until ExecuteAsync assigns
        /// it.
        /// </summary>
        private Task<ServerInfo> Task;

        [ScriptAlias("Role")]
        [DisplayName("Server role")]
        [SuggestableValue(typeof(ServerRoleNameSuggestionProvider))]
        [Description("A server role that defines the list of servers to be used as the source of the pool.")]
        public string Role { get; set; }
        /// <summary>
        /// As an output property, the name assigned at the end of ExecuteAsync goes to the variable
        /// bound here, $AcquiredServerName by default.
        /// </summary>
        [Output]
        [ScriptAlias("ServerName")]
        [DisplayName("Server name output")]
        [DefaultValue("$AcquiredServerName")]
        public string ServerName { get; set; }
        [Category("Advanced")]
        [ScriptAlias("Verbose")]
        [DisplayName("Log verbose")]
        public bool LogVerbose { get; set; }
        [Category("Advanced")]
        [ScriptAlias("DoNotShare")]
        [DisplayName("Do not share")]
        [Description("Do not share this server between multiple AcquireServerOperation uses in this execution. This means that you must call Release Server in order to acquire the same server before the execution finishes.")]
        public bool DoNotShare { get; set; }

        /// <summary>
        /// A null position yields no progress object. Otherwise 0 gives "next in queue", 1 gives
        /// "waiting for 1 execution", and 3 gives "waiting for 3 executions".
        /// </summary>
        public override OperationProgress GetProgress()
        {
            var queuePosition = ResourcePoolManager.Instance.GetPositionInQueue(this.Role, this.Task);
            if (queuePosition.HasValue)
            {
                return new OperationProgress(null, queuePosition == 0 ? "next in queue" : queuePosition == 1 ? "waiting for 1 execution" : $"waiting for {queuePosition} executions", true);
            }
            else
            {
                return null;
            }
        }
        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            this.LogInformation("Acquiring server...");
            if (LogVerbose)
            {
                this.LogDebug("Before acquisition...");
                ResourcePoolManager.Instance.LogAcquisitions(this);
            }
            // Stored before awaiting so GetProgress can see the task while it is still queued.
            this.Task = ResourcePoolManager.Instance.AcquireServerAsync(this.Role, context, this.DoNotShare);
            var server = await this.Task.ConfigureAwait(false);
            if (LogVerbose)
            {
                this.LogDebug("After acquisition...");
                ResourcePoolManager.Instance.LogAcquisitions(this);
            }
            this.LogDebug("Setting " + ServerName + " output variable...");
            // Setting the output property here makes the acquired name available to later script
            // steps, such as the for server block in the example.
            this.ServerName = server.Name;
            this.LogInformation("Server '" + server.Name + "' acquired.");
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Acquire Server"),
                new RichDescription(
                    "from ", new Hilite(config[nameof(Role)])
                )
            );
        }
    }
}
