/*
 * Carries one deployable of a release in JSON form. It is filled either from a joined data row
 * when a release is returned, or from a "::"-separated string when a request names deployables.
 * Version and application are left out of the JSON when null.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    internal sealed class ReleaseDeployableJsonModel
    {
        public ReleaseDeployableJsonModel()
        {
        }
        public ReleaseDeployableJsonModel(ReleaseDeployables_Extended rd)
        {
            this.Name = rd.Deployable_Name;
            this.ApplicationName = rd.Referenced_Application_Name;
            this.Version = rd.Referenced_Release_Number;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("application", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ApplicationName { get; set; }

        public static ReleaseDeployableJsonModel ParseColonSeparatedString(string v)
        {
            // Blank input yields null instead of an error, so callers can filter it out.
            if (string.IsNullOrWhiteSpace(v))
                return null;

            // The split makes at most three parts, so any further "::" stays in the last part:
            // "A::B::C::D" gives version "C::D". Empty pieces are dropped, so "::" alone yields no
            // parts and reaches the 404 branch.
            string[] parts = v.Split(new string[] { "::" }, 3, StringSplitOptions.RemoveEmptyEntries);

            // With two parts the first is always the name, so "App::Web" reads as name App and
            // version Web. An application is only recognised when all three parts are present.
            if (parts.Length == 1)
                return new ReleaseDeployableJsonModel { Name = parts[0] };
            else if (parts.Length == 2)
                return new ReleaseDeployableJsonModel { Name = parts[0], Version = parts[1] };
            else if (parts.Length == 3)
                return new ReleaseDeployableJsonModel { ApplicationName = parts[0], Name = parts[1], Version = parts[2] };
            else
                throw new HttpException(404, "Invalid deployable name, format is [ImportedFromAppName::]DeployableName[::ReferencedVersion]");
        }
    }
}
