/*
 * Holds a deployable name and an optional release number, which Json.NET leaves out of its output
 * when null.
 */
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications
{
    public sealed class ReleaseDeployableTemplate
    {
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ReferencedReleaseNumber { get; set; }
    }
}
