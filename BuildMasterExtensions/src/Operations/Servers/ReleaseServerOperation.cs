/*
 * Releases a server acquired earlier in the execution back to its pool through the
 * ResourcePoolManager singleton. A ServerReleaseException from the manager is logged as an error
 * instead of failing the operation. With verbose logging, the manager's acquisitions are dumped
 * before and after the attempt.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Execution.ResourcePools;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Servers
{
    [DisplayName("Release Server")]
    [Description("Releases a server from a resource pool if acquired previously in the execution.")]
    [DefaultProperty(nameof(ServerName))]
    [ScriptAlias("Release-Server")]
    [Tag("servers")]
    [Example(@"
# releases a server acquired earlier
Acquire-Server( 
   Role: build-servers,
   ServerName => $AcquiredServerName
);

# ...

Release-Server( 
   Role: build-servers,
   Server: $AcquiredServerName
);
")]
    public sealed class ReleaseServerOperation : ExecuteOperation
    {
        [Required]
        [ScriptAlias("Server")]
        [DisplayName("Server name")]
        public string ServerName { get; set; }

        /// <summary>
        /// The value is passed to ReleaseServer as given, blank included; the placeholder shows
        /// "global" when it is empty.
        /// </summary>
        [ScriptAlias("Role")]
        [DisplayName("Server role")]
        [SuggestableValue(typeof(ServerRoleNameSuggestionProvider))]
        [PlaceholderText("global")]
        public string RoleName { get; set; }
        [Category("Advanced")]
        [ScriptAlias("Verbose")]
        [DisplayName("Log verbose")]
        public bool LogVerbose { get; set; }

        public override Task ExecuteAsync(IOperationExecutionContext context)
        {
            this.LogInformation("Releasing server '" + this.ServerName + "'...");
            if (LogVerbose)
            {
                this.LogDebug("Before release...");
                ResourcePoolManager.Instance.LogAcquisitions(this);
            }
            // Only ServerReleaseException is caught; any other exception leaves the operation
            // after the finally block has run.
            try
            {
                ResourcePoolManager.Instance.ReleaseServer(this.ServerName, this.RoleName, context);
            }
            catch (ServerReleaseException ex)
            {
                this.LogError(ex.Message);
            }
            finally
            {
                // The after-release dump sits in finally, so it is written whether or not
                // ReleaseServer threw.
                if (LogVerbose)
                {
                    this.LogDebug("After release...");
                    ResourcePoolManager.Instance.LogAcquisitions(this);
                }
            }
            this.LogInformation("Server released.");
            return Complete;
        }

        /// <summary>
        /// The description shows only the server name, not the role.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Release Server ", new Hilite(config[nameof(ServerName)]))
            );
        }
    }
}
