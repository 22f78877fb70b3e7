/*
 * Keeps stored scheduled-job monitor configurations loadable, including those saved under the type
 * name given in PersistFrom, while performing no monitoring. Only GetDescription works; the state
 * lookup, StateType and ResourceType all throw NotSupportedException.
 */
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    [DisplayName("Scheduled Job")]
    [Description("Runs on a routine basis")]
    [PersistFrom("Privobex.BuildMaster.Extensibility.ResourceMonitors.ScheduledJob,BuildMasterExtensions")]
    public sealed class ScheduledJobMonitor : ResourceMonitor
    {
        [Persistent]
        public string CronExpression { get; set; }

        public override Task<IReadOnlyDictionary<string, ResourceMonitorState>> GetCurrentStatesAsync(
            IResourceMonitorContext context,
            CancellationToken cancellationToken
        ) => throw new NotSupportedException();

        /// <summary>
        /// Because this throws, ResourceMonitorModel.StateTypeDisplayName also throws for this
        /// monitor.
        /// </summary>
        public override Type StateType => throw new NotSupportedException();

        public override Type ResourceType => throw new NotSupportedException();

        public override RichDescription GetDescription() => new RichDescription("Run on a schedule");
    }
}
