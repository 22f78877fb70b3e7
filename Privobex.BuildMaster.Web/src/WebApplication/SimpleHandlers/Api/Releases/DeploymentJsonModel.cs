/*
 * JSON shape of a deployment in the release API. Constructors build it from execution rows,
 * copying columns and writing dates as round-trip "o" strings. FromRequest builds it from a
 * request, either from a JSON body or from query and form fields. GetDeploymentStatus turns a
 * row's run state and status codes into a lowercase status word. The obsolete package properties
 * alias the build ones, so both names read and write the same values.
 */
using System;
using System.IO;
using System.Web;
using Privobex;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    /// <summary>
    /// The raw structure of a JSON response.
    /// </summary>
    internal class DeploymentJsonModel
    {
        /// <summary>
        /// Used by JSON deserialization and by the object initializer in FromRequest.
        /// </summary>
        public DeploymentJsonModel()
        {
        }
        /// <summary>
        /// Leaves Plan unset, so it serializes as "plan": null. EnvironmentId and EnvironmentName
        /// are not set here either, and they are omitted because their attributes ignore defaults.
        /// </summary>
        public DeploymentJsonModel(PipelineStageDeploymentExecutions_Extended e)
        {
            this.Id = e.Execution_Id;
            this.Status = GetDeploymentStatus(e);
            this.Started = e.ExecutionStart_Date.ToString("o");
            // An unfinished execution gets null, which is still written as "ended": null since
            // this property has no ignore setting.
            this.Ended = e.ExecutionEnded_Date.HasValue ? e.ExecutionEnded_Date.Value.ToString("o") : null;
            this.CreatedBy = e.CreatedBy_User_Name;
            this.CreatedOn = e.CreatedOn_Date?.ToString("o");
            this.CanceledBy = e.CanceledBy_User_Name;
            // Stays null unless canceled, and is then left out of the JSON together with
            // canceledBy.
            this.CanceledOn = e.CanceledOn_Date.HasValue ? e.CanceledOn_Date.Value.ToString("o") : null;
            this.PipelineName = e.Pipeline_Name;
            this.PipelineStageName = e.PipelineStage_Name;
            this.ApplicationId = e.Application_Id;
            this.ApplicationName = e.Application_Name;
            this.ReleaseId = e.Release_Id;
            this.ReleaseNumber = e.Release_Number;
            this.ReleaseName = e.Release_Name;
            this.BuildId = e.Build_Id;
            this.BuildNumber = e.Build_Number;
        }
        /// <summary>
        /// Same mapping as the deployment-row constructor, plus the plan name.
        /// </summary>
        public DeploymentJsonModel(PipelineStageTargetExecutions_Extended e)
        {
            this.Id = e.Execution_Id;
            this.Status = GetDeploymentStatus(e);
            this.Started = e.ExecutionStart_Date.ToString("o");
            this.Ended = e.ExecutionEnded_Date.HasValue ? e.ExecutionEnded_Date.Value.ToString("o") : null;
            this.CreatedBy = e.CreatedBy_User_Name;
            this.CreatedOn = e.CreatedOn_Date?.ToString("o");
            this.CanceledBy = e.CanceledBy_User_Name;
            this.CanceledOn = e.CanceledOn_Date.HasValue ? e.CanceledOn_Date.Value.ToString("o") : null;
            this.PipelineName = e.Pipeline_Name;
            this.PipelineStageName = e.PipelineStage_Name;
            this.ApplicationId = e.Application_Id;
            this.ApplicationName = e.Application_Name;
            this.ReleaseId = e.Release_Id;
            this.ReleaseNumber = e.Release_Number;
            this.ReleaseName = e.Release_Name;
            this.BuildId = e.Build_Id;
            this.BuildNumber = e.Build_Number;
            this.Plan = e.Plan_Name;
        }

        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("plan")]
        public string Plan { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("started")]
        public string Started { get; set; }
        [JsonProperty("ended")]
        public string Ended { get; set; }
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }
        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }
        /// <summary>
        /// DefaultValueHandling.Ignore omits the property when its value is the type default: null
        /// for strings and int?, and 0 for int.
        /// </summary>
        [JsonProperty("canceledBy", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CanceledBy { get; set; }
        [JsonProperty("canceledOn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CanceledOn { get; set; }
        [JsonProperty("pipelineName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PipelineName { get; set; }
        [JsonProperty("pipelineStageName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PipelineStageName { get; set; }
        [JsonProperty("environmentId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? EnvironmentId { get; set; }
        [JsonProperty("environmentName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string EnvironmentName { get; set; }
        [JsonProperty("applicationId")]
        public int? ApplicationId { get; set; }
        [JsonProperty("applicationName")]
        public string ApplicationName { get; set; }
        [JsonProperty("releaseId")]
        public int? ReleaseId { get; set; }
        [JsonProperty("releaseNumber")]
        public string ReleaseNumber { get; set; }
        [JsonProperty("releaseName")]
        public string ReleaseName { get; set; }
        /// <summary>
        /// A BuildId of 0 is omitted from output.
        /// </summary>
        [JsonProperty("buildId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int BuildId { get; set; }
        [JsonProperty("buildNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string BuildNumber { get; set; }

        /// <summary>
        /// Both buildId and packageId are written with the same value. On input, whichever appears
        /// later in the JSON wins, since both set BuildId.
        /// </summary>
        [Obsolete("Use BuildId instead.")]
        [JsonProperty("packageId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int PackageId { get { return this.BuildId; } set { this.BuildId = value; } }

        [Obsolete("Use BuildNumber instead.")]
        [JsonProperty("packageNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PackageNumber { get { return this.BuildNumber; } set { this.BuildNumber = value; } }

        public static DeploymentJsonModel FromRequest(HttpRequest request)
        {
            if (string.Equals(request.ContentType, "application/json", StringComparison.OrdinalIgnoreCase))
            {
                // The body is deserialized by the JsonProperty names above, so old clients may
                // send packageId/packageNumber.
                using (var r = new StreamReader(request.InputStream, PrivobexLib.UTF8Encoding))
                    return JsonConvert.DeserializeObject<DeploymentJsonModel>(r.ReadToEnd());
            }
            else
            {
                // Missing or non-numeric ids become 0, including the nullable ApplicationId and
                // ReleaseId. The fallback keys apply only when the first key is absent:
                // "deploymentId=x&id=5" gives Id 0, not 5.
                return new DeploymentJsonModel
                {
                    ApplicationId = AH.ParseInt(request["applicationId"]) ?? 0,
                    ApplicationName = request["applicationName"],
                    Id = AH.ParseInt(request["deploymentId"] ?? request["id"]) ?? 0,
                    BuildId = AH.ParseInt(request["buildId"] ?? request["packageId"]) ?? 0,
                    BuildNumber = request["buildNumber"] ?? request["packageNumber"],
                    ReleaseId = AH.ParseInt(request["releaseId"]) ?? 0,
                    ReleaseNumber = request["releaseNumber"],
                    ReleaseName = request["releaseName"],
                    PipelineName = request["pipelineName"],
                    PipelineStageName = request["pipelineStageName"],
                    Status = request["status"],
                };
            }
        }

        /// <summary>
        /// Run state is checked before outcome, so a pending or executing row reports that even
        /// with an error code. Among the rest, Error gives "failed", Warning gives "warned", and
        /// every other status "succeeded".
        /// </summary>
        internal static string GetDeploymentStatus(PipelineStageDeploymentExecutions_Extended e)
        {
            if (e.ExecutionRunState_Code == ExecutionRunState.Pending)
                return "pending";
            if (e.ExecutionRunState_Code == ExecutionRunState.Executing)
                return "executing";
            if (e.ExecutionStatus_Code == ExecutionStatus.Error)
                return "failed";
            if (e.ExecutionStatus_Code == ExecutionStatus.Warning)
                return "warned";
            return "succeeded";
        }
        /// <summary>
        /// Same mapping as above for a general execution row.
        /// </summary>
        internal static string GetDeploymentStatus(Executions_Extended e)
        {
            if (e.ExecutionRunState_Code == ExecutionRunState.Pending)
                return "pending";
            if (e.ExecutionRunState_Code == ExecutionRunState.Executing)
                return "executing";
            if (e.ExecutionStatus_Code == ExecutionStatus.Error)
                return "failed";
            if (e.ExecutionStatus_Code == ExecutionStatus.Warning)
                return "warned";
            return "succeeded";
        }
        /// <summary>
        /// Same mapping as above for a target execution row.
        /// </summary>
        internal static string GetDeploymentStatus(PipelineStageTargetExecutions_Extended e)
        {
            if (e.ExecutionRunState_Code == ExecutionRunState.Pending)
                return "pending";
            if (e.ExecutionRunState_Code == ExecutionRunState.Executing)
                return "executing";
            if (e.ExecutionStatus_Code == ExecutionStatus.Error)
                return "failed";
            if (e.ExecutionStatus_Code == ExecutionStatus.Warning)
                return "warned";
            return "succeeded";
        }
    }
}
