/*
 * Shapes a release for the JSON API in both directions. The two-argument constructor copies a
 * release row and its deployable rows into JSON-ready fields. FromRequest builds an instance from
 * an incoming request, either by deserialising a JSON body or by reading individual query-string
 * and form values. Dates are held as round-trip ISO 8601 strings, and optional members are omitted
 * from output when null. Legacy property names read and write the same storage as the current
 * ones, so old and new JSON keys always carry equal values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    internal sealed class ReleaseJsonModel : CommonInput
    {
        public ReleaseJsonModel()
        {
        }
        public ReleaseJsonModel(Releases_Extended r, IEnumerable<ReleaseDeployables_Extended> d)
        {
            this.Id = r.Release_Id;
            this.Number = r.Release_Number;
            this.Name = r.Release_Name;
            this.Sequence = r.Release_Sequence;
            this.Template = r.ReleaseTemplate_Name;
            // The status name is lowercased with the invariant culture, so the text sent does not
            // depend on the server's culture.
            this.Status = ReleaseStatus.GetName(r.ReleaseStatus_Name).ToLowerInvariant();
            this.CreatedBy = r.CreatedBy_User_Name;
            // The "o" format gives round-trip ISO 8601 text including offset information, and a
            // missing date stays null instead of being formatted.
            this.CreatedOn = r.CreatedOn_Date?.ToString("o");
            this.CanceledBy = r.CancelledBy_User_Name;
            this.CanceledOn = r.CancelledOn_Date?.ToString("o");
            this.TargetDate = r.Target_Date?.ToString("o");
            this.ApplicationId = r.Application_Id;
            this.ApplicationName = r.Application_Name;
            this.PipelineName = r.Pipeline_Name;
            this.FurthestBuildId = r.Furthest_Build_Id;
            this.FurthestBuildNumber = r.Furthest_Build_Number;
            this.LatestBuildId = r.Latest_Build_Id;
            this.LatestBuildNumber = r.Latest_Build_Number;
            // ToArray converts every deployable row now, so the deferred Select is not re-run each
            // time the model is serialised.
            this.Deployables = d.Select(e => new ReleaseDeployableJsonModel(e)).ToArray();
        }

        /// <summary>
        /// Id and ApplicationId carry no Ignore setting, so a value of 0 is still written out.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("sequence")]
        public long Sequence { get; set; }
        [JsonProperty("template", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Template { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }
        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }
        [JsonProperty("canceledBy", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CanceledBy { get; set; }
        [JsonProperty("canceledOn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CanceledOn { get; set; }
        [JsonProperty("targetDate", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TargetDate { get; set; }
        [JsonProperty("applicationId")]
        public int ApplicationId { get; set; }
        [JsonProperty("applicationName")]
        public string ApplicationName { get; set; }
        [JsonProperty("pipelineName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PipelineName { get; set; }
        [JsonProperty("furthestBuildId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? FurthestBuildId { get; set; }
        [JsonProperty("furthestBuildNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FurthestBuildNumber { get; set; }
        [JsonProperty("latestBuildId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? LatestBuildId { get; set; }
        [JsonProperty("latestBuildNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LatestBuildNumber { get; set; }
        [JsonProperty("deployables", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ReleaseDeployableJsonModel[] Deployables { get; set; }

        /// <summary>
        /// The obsolete package-named properties have no storage of their own and forward to the
        /// build properties. Serialising therefore writes both the old and new keys with equal
        /// values, and a request using either key fills the same field.
        /// </summary>
        [Obsolete("Use FurthestBuildId instead.")]
        [JsonProperty("furthestPackageId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? FurthestPackageId { get => this.FurthestBuildId; set => this.FurthestBuildId = value; }
        [Obsolete("Use FurthestBuildNumber instead.")]
        [JsonProperty("furthestPackageNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FurthestPackageNumber { get => this.FurthestBuildNumber; set => this.FurthestBuildNumber = value; }
        [Obsolete("Use LatestBuildId instead.")]
        [JsonProperty("latestPackageId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? LatestPackageId { get => this.LatestBuildId; set => this.LatestBuildId = value; }
        [Obsolete("Use LatestBuildNumber instead.")]
        [JsonProperty("latestPackageNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LatestPackageNumber { get => this.LatestBuildNumber; set => this.LatestBuildNumber = value; }
        /// <summary>
        /// releaseName and releaseNumber forward to Name and Number in the same way, so either
        /// spelling is accepted. When both appear in one body, the one read last wins.
        /// </summary>
        [JsonProperty("releaseName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReleaseName { get => this.Name; set => this.Name = value; }
        [JsonProperty("releaseNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReleaseNumber { get => this.Number; set => this.Number = value; }

        public static ReleaseJsonModel FromRequest(HttpRequest request)
        {
            // Any content type containing application/json, such as one with a charset suffix,
            // takes the JSON path. Every other request is read field by field.
            if (request.ContentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return ReadJsonFromRequestContent<ReleaseJsonModel>(request);
            }

            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables, so each key may come from any of them. releaseId, releaseNumber and
            // releaseName take precedence over the shorter id, number and name keys. An absent
            // applicationId or releaseId leaves 0.
            return new ReleaseJsonModel
            {
                ApplicationId = AH.ParseInt(request["applicationId"]) ?? 0,
                ApplicationName = request["applicationName"],
                Id = AH.ParseInt(request["releaseId"] ?? request["id"]) ?? 0,
                Number = request["releaseNumber"] ?? request["number"],
                Name = request["releaseName"] ?? request["name"],
                PipelineName = request["pipelineName"],
                Status = request["status"],
                Deployables = ParseDeployablesFromRequest(request),
                Variables = ParseVariablesFromRequest(request)
            };
        }

        /// <summary>
        /// Every "deployable" value is collected, query-string ones first and then form ones, so a
        /// request may list several, each parsed from the "::" form. For example,
        /// ?deployable=Web&amp;deployable=Core::1.2 gives two entries, the second with version 1.2.
        /// Blank values parse to null and are dropped, while a value like "::" throws and fails the
        /// whole request.
        /// </summary>
        private static ReleaseDeployableJsonModel[] ParseDeployablesFromRequest(HttpRequest request)
        {
            var deployableStrings = (request.QueryString.GetValues("deployable") ?? new string[0]).Concat(request.Form.GetValues("deployable") ?? new string[0]);

            return deployableStrings.Select(d => new { d, parsed = ReleaseDeployableJsonModel.ParseColonSeparatedString(d) }).Where(a => a.parsed != null).Select(a => a.parsed).ToArray();
        }
    }
}
