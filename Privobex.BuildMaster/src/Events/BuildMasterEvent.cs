using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Events
{
    /// <summary>
    /// Base class for events that can be fired in BuildMaster.
    /// </summary>
    /// <remarks>An event by itself has no side-effect or impact on execution; Use the API in conjunction with the UI to configure events.</remarks>
    public abstract class BuildMasterEvent
    {
        /// <summary>
        /// Each subclass in this assembly must carry EventPropertiesAttribute. Any that lacks it
        /// adds a null entry to the list.
        /// </summary>
        private static readonly Lazy<EventPropertiesAttribute[]> allEvents = new(() => typeof(BuildMasterEvent).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BuildMasterEvent))).Select(t => t.GetCustomAttribute<EventPropertiesAttribute>()).ToArray());
        /// <summary>
        /// Picks the attributes whose codes match these three event types. A code with no
        /// attributed class is dropped by the join.
        /// </summary>
        private static readonly Lazy<EventPropertiesAttribute[]> workflowOnlyEvents = new(() => new[] { ExecutionCompleteEvent.EventCode, BuildPromotionCompletedEvent.EventCode, ExecutionCanceledEvent.EventCode }.Join(allEvents.Value, c => c, e => e.EventCode, (c, e) => e).ToArray());

        /// <summary>
        /// Set only through Initialize. Stays null for an event that has not been initialized,
        /// which GetDetail and GetDetails reject.
        /// </summary>
        internal IDictionary<string, object> details;

        internal BuildMasterEvent() { }

        /// <summary>
        /// The ID of the application to which the event current pertains.
        /// </summary>
        public int? ApplicationId { get; private set; }

        /// <summary>
        /// Optional occurrence identifier passed through the factory. It is null unless supplied.
        /// </summary>
        public int? EventOccurrenceId { get; private set; }

        /// <summary>
        /// Gets the documented event code for the current event.
        /// </summary>
        public string EventCode => this.GetType().GetCustomAttribute<EventPropertiesAttribute>()?.EventCode;

        /// <summary>
        /// Gets the documented event description for the current event.
        /// </summary>
        public string EventDescription => this.GetType().GetCustomAttribute<EventPropertiesAttribute>()?.EventDescription;

        /// <summary>
        /// Retrieves all BuildMaster events.
        /// </summary>
        /// <returns>All BuildMaster events.</returns>
        public static EventPropertiesAttribute[] GetBuildMasterEvents()
        {
            return allEvents.Value;
        }

        /// <summary>
        /// Returns BuildMaster events that can only be used within workflows.
        /// </summary>
        /// <returns>Collection of <see cref="EventPropertiesAttribute"/> objects.</returns>
        public static EventPropertiesAttribute[] GetWorkflowOnlyBuildMasterEvents()
        {
            return workflowOnlyEvents.Value;
        }

        /// <summary>
        /// Returns event detail for the current event.
        /// </summary>
        /// <param name="keyName">Case-insensitive key identifier.</param>
        /// <returns>Object corresponding to the event detail.</returns>
        public object GetDetail(string keyName)
        {
            // The key is looked up as given. Whether case is ignored depends on the comparer of
            // the dictionary passed to Initialize.
            if (string.IsNullOrEmpty(keyName))
                throw new ArgumentNullException(nameof(keyName));
            if (this.details == null)
                throw new InvalidOperationException("Event details have not been initialized.");

            // A missing key throws KeyNotFoundException from the dictionary indexer instead of
            // returning null.
            return this.details[keyName];
        }

        /// <summary>
        /// Returns event details for the current event
        /// </summary>
        /// <returns>Collection of details of the current event.</returns>
        public IEnumerable<KeyValuePair<string, object>> GetDetails()
        {
            if (this.details == null)
                throw new InvalidOperationException("Event details have not been initialized.");

            // Returns a copy so callers cannot change the stored details.
            return this.details.ToList();
        }

        /// <summary>
        /// The details dictionary is kept by reference, not copied, so later changes to it show
        /// through GetDetail.
        /// </summary>
        internal void Initialize(int? applicationId, IDictionary<string, object> details, int? eventOccurrenceId = null)
        {
            this.details = details;
            this.ApplicationId = applicationId;
            this.EventOccurrenceId = eventOccurrenceId;
        }
    }
}
