using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.Serialization;
using Xunit;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The HTTP APIs under /api as a user with an API key calls them, on the web application as it is started.
    /// </summary>
    public sealed class HttpApiTests : IClassFixture<WebApplicationTests.WebAppHost>
    {
        private readonly WebApplicationTests.WebAppHost host;

        public HttpApiTests(WebApplicationTests.WebAppHost host) => this.host = host;

        /// <summary>
        /// A scoped variable set through the variables API is written as the key's user (the API key user here),
        /// whose privileges the scope's check reads.
        /// </summary>
        [Fact]
        public async Task VariablesApi_ScopedSingle_WritesTheVariableAsTheKeysUser()
        {
            var name = "api-sweep-" + Guid.NewGuid().ToString("N");
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowVariablesManagementApi = true }));
            var environmentId = DB.Environments_CreateOrUpdateEnvironment(name).Value;
            var (client, _) = this.host.CreateClient();
            client.DefaultRequestHeaders.Add("X-ApiKey", name);

            var response = await client.PostAsync("/api/variables/scoped/single", new StringContent("{\"name\":\"SweepVar\",\"value\":\"v1\",\"environment\":\"" + name + "\"}", Encoding.UTF8, "application/json"));

            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            var variable = DB.Variables_GetVariablesForScope(environmentId, null, null, null, null).Single(v => v.Variable_Name == "SweepVar");
            Assert.Equal("v1", Encoding.UTF8.GetString(variable.Variable_Value));
        }

        /// <summary>
        /// The scoped variables are listed under the names their write reads, so a group's variable listed by
        /// GET scoped/all keeps its group when the list is posted back.
        /// </summary>
        [Fact]
        public async Task VariablesApi_ScopedAll_ListsAGroupsVariableUnderTheNameItsWriteReads()
        {
            var name = "api-sweep-" + Guid.NewGuid().ToString("N");
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowVariablesManagementApi = true }));
            var groupId = DB.ApplicationGroups_CreateOrUpdateApplicationGroup(null, name, null).Value;
            DB.Variables_CreateOrUpdateVariable("GroupVar", "S", Encoding.UTF8.GetBytes("g1"), ApplicationGroup_Id: groupId);
            var (client, _) = this.host.CreateClient();
            client.DefaultRequestHeaders.Add("X-ApiKey", name);

            var listed = await client.GetStringAsync("/api/variables/scoped/all");

            Assert.Contains("\"application-group\":\"" + name + "\"", listed);
        }

        /// <summary>A variable scoped to an application group alone is written through scoped/single.</summary>
        [Fact]
        public async Task VariablesApi_ScopedSingle_WritesAVariableScopedToAnApplicationGroupAlone()
        {
            var name = "api-sweep-" + Guid.NewGuid().ToString("N");
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowVariablesManagementApi = true }));
            var groupId = DB.ApplicationGroups_CreateOrUpdateApplicationGroup(null, name, null).Value;
            var (client, _) = this.host.CreateClient();
            client.DefaultRequestHeaders.Add("X-ApiKey", name);

            var response = await client.PostAsync("/api/variables/scoped/single", new StringContent("{\"name\":\"GroupVar\",\"value\":\"g1\",\"application-group\":\"" + name + "\"}", Encoding.UTF8, "application/json"));

            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            var variable = DB.Variables_GetVariablesForScope(null, null, null, groupId, null).Single(v => v.Variable_Name == "GroupVar");
            Assert.Equal("g1", Encoding.UTF8.GetString(variable.Variable_Value));
        }

        /// <summary>The scope resolver's refusal of an unknown environment is answered with its own status (400).</summary>
        [Fact]
        public async Task VariablesApi_ScopedSingle_WithAnUnknownEnvironment_Answers400()
        {
            var name = "api-sweep-" + Guid.NewGuid().ToString("N");
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowVariablesManagementApi = true }));
            var (client, _) = this.host.CreateClient();
            client.DefaultRequestHeaders.Add("X-ApiKey", name);

            var response = await client.PostAsync("/api/variables/scoped/single", new StringContent("{\"name\":\"SweepVar\",\"value\":\"v1\",\"environment\":\"" + name + "\"}", Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Invalid environment", await response.Content.ReadAsStringAsync());
        }

        /// <summary>A key impersonating a user without the privilege a handler checks is answered 403.</summary>
        [Fact]
        public async Task InfrastructureApi_ForAnImpersonatedUserWithoutThePrivilege_Answers403()
        {
            var name = "api-sweep-" + Guid.NewGuid().ToString("N");
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { CanViewInfrastructure = true, ImpersonateUser = name }));
            var (client, _) = this.host.CreateClient();

            var response = await client.GetAsync("/api/infrastructure/servers/list?key=" + name);

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("ManageInfrastructure", await response.Content.ReadAsStringAsync());
        }
    }
}
