/*
 * Carries one package (build) between the release API and its callers. One constructor flattens a
 * Builds_Extended row into JSON-named properties for output, and FromRequest fills the same
 * properties from a JSON body or from request values. Json.NET writes the camel-case names given
 * in the JsonProperty attributes and drops the rejection, pipeline and furthest-stage fields when
 * they are null. Unlike the nullable identifiers in the sibling input types, the integer
 * identifiers here fall back to 0 when absent.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Privobex.Agents;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    internal sealed class PackageJsonModel : CommonInput
    {
        public PackageJsonModel()
        {
        }

        /// <summary>
        /// Dates use the round-trip "o" format, which gives ISO 8601 text with fractional seconds
        /// and offset information. A missing date gives null, which Json.NET still writes for
        /// createdOn but omits for rejectedOn.
        /// </summary>
        public PackageJsonModel(Builds_Extended p)
        {
            this.Id = p.Build_Id;
            this.Number = p.Build_Number;
            this.Status = GetPackageStatus(p);
            this.CreatedBy = p.CreatedBy_User_Name;
            this.CreatedOn = p.CreatedOn_Date?.ToString("o");
            this.RejectedBy = p.RejectedBy_User_Name;
            this.RejectedOn = p.Rejected_Date?.ToString("o");
            this.ApplicationId = p.Application_Id;
            this.ApplicationName = p.Application_Name;
            this.PipelineId = p.Pipeline_Id;
            this.PipelineName = p.Pipeline_Name;
            this.FurthestStage = p.Furthest_PipelineStage_Name;
            this.ReleaseId = (int)p.Release_Id;
            this.ReleaseNumber = p.Release_Number;
            this.ReleaseName = p.Release_Name;
        }

        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }
        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }
        [JsonProperty("rejectedBy", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RejectedBy { get; set; }
        [JsonProperty("rejectedOn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RejectedOn { get; set; }
        [JsonProperty("applicationId")]
        public int ApplicationId { get; set; }
        [JsonProperty("applicationName")]
        public string ApplicationName { get; set; }
        [JsonProperty("pipelineId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? PipelineId { get; set; }
        [JsonProperty("pipelineName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PipelineName { get; set; }
        [JsonProperty("furthestStage", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FurthestStage { get; set; }
        [JsonProperty("releaseId")]
        public int ReleaseId { get; set; }
        [JsonProperty("releaseNumber")]
        public string ReleaseNumber { get; set; }
        [JsonProperty("releaseName")]
        public string ReleaseName { get; set; }

        public static PackageJsonModel FromRequest(HttpRequest request)
        {
            if (string.Equals(request.ContentType, "application/json", StringComparison.OrdinalIgnoreCase))
            {
                // Disposing the StreamReader also closes the request's input stream, so the body
                // is consumed here and cannot be read again later in the request.
                using (var reader = new StreamReader(request.InputStream, PrivobexLib.UTF8Encoding))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var input = new PackageJsonModel();
                    input.ParseAndAssignProperties(jsonReader);
                    return input;
                }
            }

            // Request values prefer packageId over id and packageNumber over number, so a request
            // carrying only id=12 yields Id 12. Missing or unparsed integers become 0, except
            // PipelineId, which stays null and is then left out of serialized output.
            return new PackageJsonModel
            {
                ApplicationId = AH.ParseInt(request["applicationId"]) ?? 0,
                ApplicationName = request["applicationName"],
                Id = AH.ParseInt(request["packageId"] ?? request["id"]) ?? 0,
                Number = request["packageNumber"] ?? request["number"],
                ReleaseId = AH.ParseInt(request["releaseId"]) ?? 0,
                ReleaseNumber = request["releaseNumber"],
                ReleaseName = request["releaseName"],
                PipelineId = AH.ParseInt(request["pipelineId"]),
                PipelineName = request["pipelineName"],
                FurthestStage = request["furthestStage"],
                Status = request["status"],
                Variables = ParseVariablesFromRequest(request)
            };
        }

        /// <summary>
        /// Looks up the row's status name through BuildStatus.GetName and lowercases it with the
        /// invariant culture, so the result does not change with the server's locale.
        /// </summary>
        internal static string GetPackageStatus(Builds_Extended p) => BuildStatus.GetName(p.BuildStatus_Name).ToLowerInvariant();
    }
}
