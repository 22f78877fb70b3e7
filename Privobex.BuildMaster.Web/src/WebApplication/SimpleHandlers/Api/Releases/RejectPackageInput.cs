/*
 * Gathers which package to reject from an HTTP request, reading either a JSON body or request
 * values in the same two-path way as the deploy input. The package, release and application can
 * each be named by identifier or by text. Every identifier is nullable, so absent values stay null
 * rather than becoming 0.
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
    internal sealed class RejectPackageInput : CommonInput
    {
        public RejectPackageInput()
        {
        }

        public int? PackageId { get; private set; }
        public string PackageNumber { get; private set; }
        public int? ReleaseId { get; private set; }
        public string ReleaseNumber { get; private set; }
        public string ReleaseName { get; private set; }
        public int? ApplicationId { get; private set; }
        public string ApplicationName { get; private set; }
        
        public static RejectPackageInput FromRequest(HttpRequest request)
        {
            if (string.Equals(request.ContentType, "application/json", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(request.InputStream, PrivobexLib.UTF8Encoding))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var input = new RejectPackageInput();
                    input.ParseAndAssignProperties(jsonReader);
                    return input;
                }
            }

            // The request indexer searches the query string, form, cookies and server variables in
            // turn, so a key in the query string wins over the same key in the form body.
            return new RejectPackageInput
            {
                ApplicationId = AH.ParseInt(request["applicationId"]),
                ApplicationName = request["applicationName"],
                PackageId = AH.ParseInt(request["packageId"]),
                PackageNumber = request["packageNumber"],
                ReleaseId = AH.ParseInt(request["releaseId"]),
                ReleaseNumber = request["releaseNumber"],
                ReleaseName = request["releaseName"],
                Variables = ParseVariablesFromRequest(request)
            };
        }
    }
}
