/*
 * Restarts the server in the current execution context through its agent, then waits until the
 * agent can be reached again. Both wait settings are raised to enforced minimums before use. The
 * agent call is skipped in simulation mode, though the start and finish messages are still logged.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.Diagnostics;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    /// <summary>
    /// The operation is exposed to scripts as Restart-Server, and its GetDescription uses the raw
    /// configured After value rather than the clamped one.
    /// </summary>
    [ScriptAlias("Restart-Server")]
    [DisplayName("Restart Server")]
    [Description("Restarts a server and waits for it to become available again.")]
    [Note("The After and MinimumDelay properties are advanced options, and determine how many seconds to wait before the operating system shutdown is initiated (default and minimum value is 5), and how many seconds to wait until attempting to reconnect to the agent (default and minimum value is 15). These generally should be kept at defaults, unless the server takes an extraordinary time to shutdown.")]
    [Note("If the server is used by another operation before this operation completes, then the results are undefined.")]
    [Tag("servers")]
    [ScriptNamespace("BuildMaster", PreferUnqualified = true)]
    [Example(@"
    # restart the current server after 10 seconds
    Restart-Server(
        After: 10
    );")]
    public sealed class RestartServerOperation : ExecuteOperation
    {
        [ScriptAlias("After")]
        [DisplayName("Restart after")]
        [PlaceholderText("default (immediately)")]
        public int GracePeriodSeconds { get; set; }
        [ScriptAlias("MinimumDelay")]
        [DisplayName("Minimum reconnect wait")]
        [PlaceholderText("default (15 seconds)")]
        public int MinimumDelay { get; set; }

        /// <summary>
        /// Missing-server and unsupported-agent cases only log an error and return; they do not
        /// throw.
        /// </summary>
        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            if (context.ServerName == null)
            {
                this.LogError("There is no server currently in context.");
                return;
            }
            // Only a ConnectingAgent offers RestartAsync, so any other agent type ends the
            // operation here.
            if (!(context.Agent is ConnectingAgent))
            {
                this.LogError("This operation is currently only supported on the Privobex agent and the PowerShell agent.");
                return;
            }

            // This writes back into the property, so an unset After (0) becomes 5, while 12 stays
            // 12.
            this.GracePeriodSeconds = System.Math.Max(this.GracePeriodSeconds, 5);
            // This must follow the grace clamp, because it reads the clamped value: with both
            // settings unset the grace becomes 5 and the delay 15, and After 10 with MinimumDelay
            // 30 keeps 30.
            this.MinimumDelay = System.Math.Max(this.GracePeriodSeconds + 10, this.MinimumDelay);
                
            this.LogInformation($"Restarting {context.ServerName} server...");
            this.LogDebug("GracePeriod: " + this.GracePeriodSeconds);
            this.LogDebug("MinimumDelay: " + this.MinimumDelay);
            
            // The TimeSpan constructor takes hours, minutes and seconds, so both values are passed
            // as whole seconds.
            if (!context.Simulation)
                await ((ConnectingAgent)context.Agent).RestartAsync(new System.TimeSpan(0, 0, this.GracePeriodSeconds), new System.TimeSpan(0, 0, this.MinimumDelay), context.CancellationToken);

            this.LogInformation("Server restarted.");
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Restart current server"),
                new RichDescription("after ", new Hilite(config[nameof(this.GracePeriodSeconds)]), " seconds")
            );
        }
    }
}
