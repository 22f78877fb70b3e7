/*
 * Creates typed events from an event code. A lazily built map from each class's EventProperties
 * code picks the type, which is then instantiated and given its application id and details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Privobex.BuildMaster.Events
{
    public static class BuildMasterEventFactory
    {
        /// <summary>
        /// Built on first use; a subclass lacking the attribute throws NullReferenceException here,
        /// and two classes sharing a code make ToDictionary throw.
        /// </summary>
        private static readonly Lazy<Dictionary<string, Type>> eventTypes = new(() => typeof(BuildMasterEvent).Assembly
          .GetTypes().Where(t => t.IsSubclassOf(typeof(BuildMasterEvent)))
          .Select(t => new { t, c = t.GetCustomAttribute<EventPropertiesAttribute>().EventCode })
          .ToDictionary(o => o.c, o => o.t));

        private static Dictionary<string, Type> EventTypes => eventTypes.Value;

        public static BuildMasterEvent CreateEventWithDetails(string eventCode, int? applicationId, IDictionary<string, object> details, int? eventOccurrenceId = null)
        {
            // Codes match case-sensitively; an unknown code throws KeyNotFoundException.
            var e = (BuildMasterEvent)Activator.CreateInstance(EventTypes[eventCode]);
            e.Initialize(applicationId, details, eventOccurrenceId);
            return e;
        }
    }
}
