using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;
using Privobex.BuildMaster.Data;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The native API over SOAP (/api/soap): the web service type generated from the API's procedures, served by
    /// System.Web.Services through the web application's handler, with the API keys stored in the database.
    /// </summary>
    public sealed class SoapApiTests
    {
        [Fact]
        public async Task SoapApi_WithANativeKey_AnswersAProceduresRowsAndRefusesAnUnknownKey()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.ApiKeys_CreateOrUpdateApiKey("soap-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));
            DB.Applications_CreateApplication("soap-app-" + suffix);

            using (var host = new PipelineTests.WebHost(typeof(JsonApiWebModule)))
            {
                var (status, body) = await host.SendAsync(HttpMethod.Post, "api/soap", header: ("SOAPAction", "\"urn:privobex:buildmaster:api/Applications_GetApplications\""), body: (Envelope("soap-" + suffix), "text/xml"));
                Assert.True(status == HttpStatusCode.OK, body);
                Assert.Contains("soap-app-" + suffix, body);

                (status, body) = await host.SendAsync(HttpMethod.Post, "api/soap", header: ("SOAPAction", "\"urn:privobex:buildmaster:api/Applications_GetApplications\""), body: (Envelope("no-such-key"), "text/xml"));
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.Contains("The specified API key was not found.", body);
            }
        }

        private static string Envelope(string key) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<Applications_GetApplications xmlns=\"urn:privobex:buildmaster:api\"><API_Key>" + key + "</API_Key><IncludeInactive_Indicator>Y</IncludeInactive_Indicator></Applications_GetApplications>" +
            "</soap:Body></soap:Envelope>";
    }
}
