/*
 * Serves /health without authentication or a license and returns an indented JSON report. The
 * report holds the product name, instance id, release and informational versions, the installed
 * extensions with their versions, and the status of the service, the database and the license.
 * Each status is "OK" or "Error", and its detail field is filled only on error, except the
 * database detail, which carries the connection error message as it is.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Security;
using Privobex.Licensing;
using Privobex.Web;
using Privobex.Web.Handlers.Api;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    [RegexUrl("/health")]
    [AuthenticationNotRequired]
    [LicenseNotRequired]
    internal sealed class HealthHandler : ApiKeySecuredHandler
    {
        /// <summary>
        /// Does all its work synchronously and returns PrivobexLib.NullTask; the apiKey argument is
        /// not used.
        /// </summary>
        protected override Task ProcessRequestInternalAsync(
            HttpContext context,
            LoggedResponseStream output,
            WrappedApiKey apiKey)
        {
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = 200;

            // Maps each extension name to its version string. ToDictionary throws if two
            // extensions share a name.
            var extensions = ExtensionsManager.GetExtensions().ToDictionary(e => e.Name, e => e.Version.ToString());

            var license = LicensingInformation.Current;
            // The null-conditional leaves versionNumber null when the assembly has no
            // informational version attribute.
            var informationalVersion = typeof(HealthHandler).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            var releaseNumber = typeof(HealthHandler).Assembly.GetName().Version.ToString(3);

            // The database counts as OK when its error message is null or empty. The service
            // counts as OK only when GetStatus returns Running, and otherwise its status name is
            // the detail.
            var api = new HealthApi()
            {
                ApplicationName = SDK.ProductName,
                DatabaseStatus = string.IsNullOrEmpty(ServiceUtil.DatabaseConnectionErrorMessage) ? "OK" : "Error",
                DatabaseStatusDetails = ServiceUtil.DatabaseConnectionErrorMessage,

                ExtensionsInstalled = extensions,

                InstanceName = SDK.GetConfigValue("Agents.InstanceId") ?? null,

                LicenseStatus = WUtil.SystemHealth.LicenseError ? "Error" : "OK",
                LicenseStatusDetail = WUtil.SystemHealth.LicenseError ? license.LicenseKeyStatusDescription : null,

                VersionNumber = informationalVersion,
                ReleaseNumber = releaseNumber,

                ServiceStatus = ServiceUtil.GetStatus() == ExtendedServiceStatus.Running ? "OK" : "Error",
                ServiceStatusDetail = ServiceUtil.GetStatus() == ExtendedServiceStatus.Running ? null : ServiceUtil.GetStatus().ToString()
            };

            var serializer = new JsonSerializer();
            // leaveOpen keeps the output stream open after the writer is disposed. The JSON is
            // flushed before disposal so that all bytes reach output.
            using (var writer = new StreamWriter(output, Privobex.PrivobexLib.UTF8Encoding, 4096, true))
            using (var jsonWriter = new JsonTextWriter(writer) { Formatting = Formatting.Indented })
            {
                serializer.Serialize(jsonWriter, api);
                jsonWriter.Flush();
            }

            return Privobex.PrivobexLib.NullTask;
        }

        /// <summary>
        /// Defines the shape of the JSON body; the JsonProperty attributes set its camelCase field
        /// names.
        /// </summary>
        private class HealthApi
        {
            [JsonProperty("applicationName")]
            public string ApplicationName { get; set; }
            [JsonProperty("instanceName")]
            public string InstanceName { get; set; }
            [JsonProperty("releaseNumber")]
            public string ReleaseNumber { get; set; }
            [JsonProperty("versionNumber")]
            public string VersionNumber { get; set; }
            /// <summary>
            /// Declared as object so that the extension dictionary serializes as a JSON object of
            /// name to version.
            /// </summary>
            [JsonProperty("extensionsInstalled")]
            public object ExtensionsInstalled { get; set; }
            [JsonProperty("serviceStatus")]
            public string ServiceStatus { get; set; }
            [JsonProperty("serviceStatusDetail")]
            public string ServiceStatusDetail { get; set; }
            [JsonProperty("databaseStatus")]
            public string DatabaseStatus { get; set; }
            [JsonProperty("databaseStatusDetails")]
            public string DatabaseStatusDetails { get; set; }
            [JsonProperty("licenseStatus")]
            public string LicenseStatus { get; set; }
            [JsonProperty("licenseStatusDetail")]
            public string LicenseStatusDetail { get; set; }
        }
    }
}
