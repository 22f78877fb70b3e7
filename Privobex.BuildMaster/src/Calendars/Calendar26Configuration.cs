/*
 * Persisted settings for a calendar: the application ids to show plus flags selecting which kinds
 * of dates appear and whether weekends are hidden.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Calendars
{
    [PersistFrom("Privobex.BuildMaster.Calendars.Calendar2Configuration,BuildMaster")]
    public sealed class Calendar26Configuration
    {
        [Persistent]
        public int[] ApplicationIds { get; set; } = [];

        [Persistent]
        public bool ShowPastDeployments { get; set; }

        [Persistent]
        public bool ShowOnlyLastStage { get; set; }

        [Persistent]
        public bool ShowScheduledDeployments { get; set; }

        [Persistent]
        public bool ShowTargetDates { get; set; }

        [Persistent]
        public bool ShowGeneratedDates { get; set; }

        [Persistent]
        public bool HideWeekends { get; set; }

        /// <summary>
        /// Builds a new ApplicationId array from the stored ids on every read, so an empty
        /// ApplicationIds gives an empty array.
        /// </summary>
        public ApplicationId[] Applications => this.ApplicationIds.Select(id => new ApplicationId(id)).ToArray();
    }
}
