/*
 * Builds the inputs for a package deployment from an HTTP request, taking either a JSON body or
 * named request values. FromRequest chooses the path by content type. For JSON, the body is
 * streamed into an empty instance through the inherited ParseAndAssignProperties. Otherwise each
 * field is read from the request collection, with numbers passed through AH.ParseInt. Numeric and
 * time fields stay null when absent, so callers can tell which identifiers were supplied.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    internal sealed class DeployPackageInput : CommonInput
    {
        public DeployPackageInput()
        {
        }

        public int? PackageId { get; private set; }
        public string PackageNumber { get; private set; }
        public int? ReleaseId { get; private set; }
        public string ReleaseNumber { get; private set; }
        public int? ApplicationId { get; private set; }
        public string ApplicationName { get; private set; }
        public string ToStage { get; private set; }
        public bool Force { get; private set; }
        public DateTime? StartTime { get; private set; }

        public static DeployPackageInput FromRequest(HttpRequest request)
        {
            // Only this exact string matches, ignoring case, so a content type that carries a
            // charset parameter takes the request-value path.
            if (string.Equals(request.ContentType, "application/json", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(request.InputStream, PrivobexLib.UTF8Encoding))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var input = new DeployPackageInput();
                    input.ParseAndAssignProperties(jsonReader);
                    return input;
                }
            }

            // Any force value other than "true" in some casing, such as "1", leaves Force false.
            // StartTime is parsed with its offset and converted to UTC, so a +02:00 value ends up
            // two hours earlier. Text that DateTimeOffset.Parse cannot read throws instead of
            // yielding null.
            return new DeployPackageInput
            {
                ApplicationId = AH.ParseInt(request["applicationId"]),
                ApplicationName = request["applicationName"],
                PackageId = AH.ParseInt(request["packageId"]),
                PackageNumber = request["packageNumber"],
                ReleaseId = AH.ParseInt(request["releaseId"]),
                ReleaseNumber = request["releaseNumber"],
                ToStage = request["toStage"],
                Force = string.Equals(request["force"], "true", StringComparison.OrdinalIgnoreCase),
                StartTime = !string.IsNullOrEmpty(request["startTime"]) ? DateTimeOffset.Parse(request["startTime"]).UtcDateTime : (DateTime?)null,
                Variables = ParseVariablesFromRequest(request)
            };
        }
    }
}
