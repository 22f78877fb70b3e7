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
    /// The variables API (/api/variables/...) over HTTP on the schema that BUILDMASTER_POSTGRES_CONNECTION_STRING names.
    /// </summary>
    public sealed class VariablesApiTests
    {
        [Fact]
        public async Task VariablesApi_WithAVariablesKey_ReadsAGlobalVariable_AndRefusesAKeyWithoutThePermission()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.ApiKeys_CreateOrUpdateApiKey("vars-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowVariablesManagementApi = true }));
            DB.ApiKeys_CreateOrUpdateApiKey("native-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));
            DB.Variables_CreateOrUpdateVariable("Var" + suffix, Domains.VariableValueType.Scalar, System.Text.Encoding.UTF8.GetBytes("value-" + suffix));

            using (var host = new PipelineTests.WebHost(typeof(JsonApiWebModule)))
            {
                var (status, body) = await host.SendAsync(HttpMethod.Get, "api/variables/global/Var" + suffix, header: ("X-ApiKey", "vars-" + suffix));
                Assert.True(status == HttpStatusCode.OK, body);
                Assert.Equal("value-" + suffix, body);

                (status, body) = await host.SendAsync(HttpMethod.Get, "api/variables/global/Var" + suffix, header: ("X-ApiKey", "native-" + suffix));
                Assert.Equal(HttpStatusCode.Forbidden, status);
            }
        }
    }
}
