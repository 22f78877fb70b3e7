using System;

namespace Privobex.BuildMaster.Events
{
    /// <summary>
    /// Specifies documentation information about a BuildMaster event.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class EventPropertiesAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventPropertiesAttribute"/> class.
        /// </summary>
        /// <param name="eventCode">The event code.</param>
        /// <param name="eventDescription">The event description.</param>
        public EventPropertiesAttribute(string eventCode, string eventDescription)
        {
            // The code is expected to match the static EventCode field declared on the event
            // class.
            this.EventCode = eventCode;
            this.EventDescription = eventDescription;
        }

        /// <summary>
        /// The event code.
        /// </summary>
        public string EventCode { get; private set; }

        /// <summary>
        /// The event description.
        /// </summary>
        public string EventDescription { get; private set; }
    }
}
