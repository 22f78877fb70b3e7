/*
 * Gathers the identifiers of a release to restore, together with variables, from either a JSON
 * body or query-string and form fields.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    internal sealed class RestoreReleaseInput : CommonInput
    {
        public RestoreReleaseInput()
        {
        }

        /// <summary>
        /// The identifiers are nullable, so a missing id stays null here instead of becoming 0 as
        /// it does in ReleaseJsonModel.
        /// </summary>
        [JsonProperty("releaseId")]
        public int? ReleaseId { get; set; }
        [JsonProperty("releaseNumber")]
        public string ReleaseNumber { get; set; }
        [JsonProperty("releaseName")]
        public string ReleaseName { get; set; }
        [JsonProperty("applicationId")]
        public int? ApplicationId { get; set; }
        [JsonProperty("applicationName")]
        public string ApplicationName { get; set; }

        public static RestoreReleaseInput FromRequest(HttpRequest request)
        {
            // Only an exact application/json content type, ignoring case, is read as JSON. A value
            // with a charset suffix falls through to field-by-field reading, whereas
            // ReleaseJsonModel accepts it.
            if (string.Equals(request.ContentType, "application/json", StringComparison.OrdinalIgnoreCase))
            {
                return ReadJsonFromRequestContent<RestoreReleaseInput>(request);
            }

            // There is no fallback to plain id, number or name keys here, so only the
            // release-prefixed keys are read.
            return new RestoreReleaseInput
            {
                ApplicationId = AH.ParseInt(request["applicationId"]),
                ApplicationName = request["applicationName"],
                ReleaseId = AH.ParseInt(request["releaseId"]),
                ReleaseNumber = request["releaseNumber"],
                ReleaseName = request["releaseName"],
                Variables = ParseVariablesFromRequest(request)
            };
        }
    }
}
