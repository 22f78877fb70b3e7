using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;
using Privobex.BuildMaster.Data;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The native JSON API (/api/json/{procedure}) over HTTP on the schema that BUILDMASTER_POSTGRES_CONNECTION_STRING
    /// names: the web application's handler, reached by its URL, with the API keys stored in the database.
    /// </summary>
    public sealed class JsonApiTests
    {
        [Fact]
        public async Task JsonApi_WithANativeKey_AnswersAProceduresRows()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.ApiKeys_CreateOrUpdateApiKey("json-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));
            DB.Applications_CreateApplication("json-app-" + suffix);

            using (var host = new PipelineTests.WebHost(typeof(JsonApiWebModule)))
            {
                var (status, body) = await host.SendAsync(HttpMethod.Get, "api/json/Applications_GetApplications?IncludeInactive_Indicator=Y", header: ("X-ApiKey", "json-" + suffix));

                Assert.True(status == HttpStatusCode.OK, body);
                Assert.Contains(JArray.Parse(body), a => (string)a["Application_Name"] == "json-app-" + suffix);
            }
        }

        /// <summary>An indicator argument in a JSON body may be the string "Y", as in a query string.</summary>
        [Fact]
        public async Task JsonApi_TakesAnIndicatorGivenAsAJsonString()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.ApiKeys_CreateOrUpdateApiKey("json-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));
            DB.Applications_CreateApplication("json-app-" + suffix);

            using (var host = new PipelineTests.WebHost(typeof(JsonApiWebModule)))
            {
                var (status, body) = await host.SendAsync(HttpMethod.Post, "api/json/Applications_GetApplications", header: ("X-ApiKey", "json-" + suffix), body: ("{\"IncludeInactive_Indicator\":\"Y\"}", "application/json"));

                Assert.True(status == HttpStatusCode.OK, body);
                Assert.Contains(JArray.Parse(body), a => (string)a["Application_Name"] == "json-app-" + suffix);
            }
        }

        /// <summary>A binary argument (a variable's value) is given in base64, as the API's byte[] arguments are.</summary>
        [Fact]
        public async Task JsonApi_TakesABinaryArgumentInBase64()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.ApiKeys_CreateOrUpdateApiKey("json-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));
            var appId = DB.Applications_CreateApplication("json-app-" + suffix);

            using (var host = new PipelineTests.WebHost(typeof(JsonApiWebModule)))
            {
                var form = new System.Collections.Generic.Dictionary<string, string> { ["Variable_Name"] = "Bin", ["ValueType_Code"] = "S", ["Variable_Value"] = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("v1")), ["Application_Id"] = appId.ToString() };
                var (status, body) = await host.SendAsync(HttpMethod.Post, "api/json/Variables_CreateOrUpdateVariable", header: ("X-ApiKey", "json-" + suffix), form: form);

                Assert.True(status == HttpStatusCode.OK, body);
                Assert.Contains(DB.Variables_GetVariablesForScope(null, null, null, null, appId), v => v.Variable_Name == "Bin" && System.Text.Encoding.UTF8.GetString(v.Variable_Value) == "v1");
            }
        }
    }

    /// <summary>What the web application's module does on its first request for the API: the key-secured handlers'
    /// key lookups and request log, and the page-free routes of the web application.</summary>
    public sealed class JsonApiWebModule : PrivobexHttpModule
    {
        protected override Task BeginFirstRequestAsync(HttpApplication app)
        {
            var web = System.Reflection.Assembly.Load("Privobex.BuildMaster.Web");
            web.GetType("Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.BuildMasterApiKeySecuredHandler").GetMethod("Initialize", System.Type.EmptyTypes).Invoke(null, null);
            DynamicHttpHandling.AddHandler(new PageFreeHandler(web));
            return Complete;
        }
    }
}
