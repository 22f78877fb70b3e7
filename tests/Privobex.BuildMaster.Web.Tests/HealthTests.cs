using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// /health as the web application routes it (HealthHandler, no sign-in, no licence), on the schema that
    /// BUILDMASTER_POSTGRES_CONNECTION_STRING names (tests/run sets it; it holds no licence key and no service node).
    /// </summary>
    public class HealthTests
    {
        [Fact]
        public void Health_ReportsTheDatabaseTheServiceAndTheMissingLicence()
        {
            // What the module's first request does before any handler runs.
            ExtensionsManager.SetEnvironmentConfiguration(null, Path.Combine(Path.GetTempPath(), "web-health-tests"), AppDomain.CurrentDomain.BaseDirectory);
            BuildMasterSdkConfig.Initialize();
            var pages = new PageFreeHandler(System.Reflection.Assembly.Load("Privobex.BuildMaster.Web"));

            var body = PageHost.Run(null, "GET", "/health", null, ctx => pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)), out int status);

            Assert.Equal(200, status);
            var health = JObject.Parse(body);
            Assert.Equal("BuildMaster", (string)health["applicationName"]);
            Assert.Equal("OK", (string)health["databaseStatus"]);
            Assert.Equal("Error", (string)health["licenseStatus"]);
            Assert.Equal("Error", (string)health["serviceStatus"]);
            Assert.Equal("NotFound", (string)health["serviceStatusDetail"]);
        }
    }
}
