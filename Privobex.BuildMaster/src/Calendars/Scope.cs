/*
 * Persisted filters for a calendar view; a null field leaves that dimension unfiltered when
 * entries are gathered.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Calendars
{
    public sealed class Scope
    {
        [Persistent]
        public int? ApplicationId { get; set; }

        [Persistent]
        public string PipelineName { get; set; }

        [Persistent]
        public string PipelineStageName { get; set; }

        [Persistent]
        public int? EnvironmentId { get; set; }
    }
}
