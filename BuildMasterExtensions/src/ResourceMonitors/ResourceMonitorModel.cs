/*
 * Loads resource monitors from the database into models. Each model combines the stored record,
 * the deserialized monitor and trigger, and the states saved for that monitor, keyed by scope name
 * without regard to case. Create throws if the monitor or trigger fails to deserialize. TryCreate
 * instead logs and returns null for a bad configuration, a disabled trigger or an inactive
 * application, and it skips any state that fails to load. The secure resource is fetched lazily:
 * the record is loaded first and then its configuration XML is deserialized.
 */
using System.ComponentModel;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Diagnostics;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    public sealed class ResourceMonitorModel
    {
        private readonly Lazy<SecureResource> resourceLazy;
        /// <summary>
        /// resourceLazy reads ResourceInfo, so the first access to Resource also triggers this
        /// database lookup.
        /// </summary>
        private readonly Lazy<SecureResources> resourceInfoLazy;

        public ResourceMonitors_Extended MonitorInfo { get; }
        public IReadOnlyDictionary<string, ResourceMonitorState> States { get; }
        public ResourceMonitor Monitor { get; }
        public ResourceMonitorTrigger Trigger { get; }

        public SecureResource Resource => this.resourceLazy.Value;
        public SecureResources ResourceInfo => this.resourceInfoLazy.Value;

        /// <summary>
        /// Falls back to the plain type name when there is no DisplayName attribute.
        /// </summary>
        public string MonitorTypeDisplayName => this.Monitor.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Monitor.GetType().Name;
        public string StateTypeDisplayName => this.Monitor.StateType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Monitor.StateType.Name;

        private ResourceMonitorModel(ResourceMonitors_Extended monitorInfo, IReadOnlyDictionary<string, ResourceMonitorState> states, ResourceMonitor monitor, ResourceMonitorTrigger trigger)
        {
            this.MonitorInfo = monitorInfo;
            this.States = states;
            this.Monitor = monitor;
            this.Trigger = trigger;

            this.resourceInfoLazy = new Lazy<SecureResources>(() =>
            {
                // Monitors without a secure resource id get null, with no database call.
                if (!this.MonitorInfo.SecureResource_Id.HasValue)
                    return null;

                return DB.SecureResources_GetSecureResource(this.MonitorInfo.SecureResource_Id);
            });

            this.resourceLazy = new Lazy<SecureResource>(() =>
            {
                if (this.ResourceInfo == null)
                    return null;

                if (!Persistence.TryDeserializeFromPersistedObjectXml<SecureResource>(this.ResourceInfo.Configuration_Xml, out var resource, throwOnError: true))
                    return null;

                // The credential name comes from the record's own column rather than from the
                // configuration XML, so it is copied on here.
                resource.CredentialName = this.ResourceInfo.Credential_Name;
                return resource;
            });
        }

        /// <summary>
        /// Both filters are optional. States come back from the same call and are grouped by
        /// monitor id; a monitor with no states gets an empty lookup group and so an empty
        /// dictionary. Because each model goes through Create, one undeserializable monitor makes
        /// the whole call throw.
        /// </summary>
        public static IReadOnlyList<ResourceMonitorModel> GetResourceMonitors(int? secureResourceId = null, int? applicationId = null)
        {
            var monitors = DB.ResourceMonitors_GetResourceMonitors(applicationId, secureResourceId);

            var stateLookup = monitors.ResourceMonitorStates.ToLookup(s => s.ResourceMonitor_Id);

            return monitors.ResourceMonitors_Extended.Select(i => Create(i, stateLookup[i.ResourceMonitor_Id])).ToList();
        }

        public static ResourceMonitorModel Create(ResourceMonitors_Extended monitorInfo, IEnumerable<ResourceMonitorStates> stateInfos)
        {
            // A false return is also turned into an exception here, not only errors raised during
            // parsing.
            if (!Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitor>(monitorInfo.ResourceMonitor_Configuration, out var monitor, throwOnError: true)
                || !Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitorTrigger>(monitorInfo.Trigger_Configuration, out var trigger, throwOnError: true))
            {
                throw new InvalidOperationException($"Error deserializing monitor (ID=\"{monitorInfo.ResourceMonitor_Id}\").");
            }

            var states = new Dictionary<string, ResourceMonitorState>(StringComparer.OrdinalIgnoreCase);

            foreach (var info in stateInfos)
            {
                // States are filtered by monitor id here, so callers may pass states that belong
                // to other monitors. Two scope names that differ only in case make Add throw.
                if (info.ResourceMonitor_Id == monitorInfo.ResourceMonitor_Id && Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitorState>(info.ResourceMonitorState_Configuration, out var state, throwOnError: true))
                {
                    states.Add(info.Scope_Name, state);
                }
            }

            return new ResourceMonitorModel(monitorInfo, states, monitor, trigger);
        }

        public static ResourceMonitorModel Create(int resourceMonitorId)
        {
            var (monitorInfo, stateInfos) = DB.ResourceMonitors_GetResourceMonitor(resourceMonitorId);

            return Create(monitorInfo, stateInfos);
        }

        /// <summary>
        /// Same result as Create, but each rejection is logged at information level and yields null
        /// instead of throwing.
        /// </summary>
        public static ResourceMonitorModel TryCreate(ResourceMonitors_Extended monitorInfo, IEnumerable<ResourceMonitorStates> stateInfos, ILogSink log)
        {
            if (!Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitor>(monitorInfo.ResourceMonitor_Configuration, out var monitor, throwOnError: false)
                || !Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitorTrigger>(monitorInfo.Trigger_Configuration, out var trigger, throwOnError: false))
            {
                log.LogInformation($"Error deserializing monitor (ID=\"{monitorInfo.ResourceMonitor_Id}\").");
                return null;
            }

            // A Nothing action marks the monitor as disabled.
            if (trigger.TriggerAction == TriggerAction.Nothing)
            {
                log.LogInformation($"Monitor (ID=\"{monitorInfo.ResourceMonitor_Id}\") is disabled (no trigger), ignoring.");
                return null;
            }

            // Active_Indicator is compared with true, so a null indicator counts as inactive.
            if (monitorInfo.Application_Id.HasValue && ApplicationCache.GetApplication(monitorInfo.Application_Id).Active_Indicator != true)
            {
                log.LogInformation($"Monitor (ID=\"{monitorInfo.ResourceMonitor_Id}\") references an inactive application (ID={monitorInfo.Application_Id}), ignoring.");
                return null;
            }

            var states = new Dictionary<string, ResourceMonitorState>(StringComparer.OrdinalIgnoreCase);

            foreach (var info in stateInfos)
            {
                if (info.ResourceMonitor_Id == monitorInfo.ResourceMonitor_Id)
                {
                    if (!Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitorState>(info.ResourceMonitorState_Configuration, out var state, throwOnError: false))
                    {
                        log.LogInformation($"Error deserializing monitor state ({monitorInfo.ResourceMonitor_Id}/\"{info.Scope_Name}\").");
                        // A bad state is skipped, and the model is still built from the remaining
                        // states.
                        continue;
                    }

                    states.Add(info.Scope_Name, state);
                }
            }

            return new ResourceMonitorModel(monitorInfo, states, monitor, trigger);
        }
    }
}
