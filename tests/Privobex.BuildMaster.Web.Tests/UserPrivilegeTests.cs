using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Serialization;
using Xunit;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>Users and their privileges as a user meets them, on the web application as it is started.</summary>
    public sealed class UserPrivilegeTests : IClassFixture<WebApplicationTests.WebAppHost>
    {
        private readonly WebApplicationTests.WebAppHost host;

        public UserPrivilegeTests(WebApplicationTests.WebAppHost host) => this.host = host;

        /// <summary>
        /// A key impersonating a user who may deploy to one environment deploys a build to the stage targeting it,
        /// as the deploy page lets that user do.
        /// </summary>
        [Fact]
        public async Task ReleasesApi_Deploy_AsAUserGrantedTheStagesEnvironment_DeploysTheBuild()
        {
            var name = "sec-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var environmentId = DB.Environments_CreateOrUpdateEnvironment(name).Value;
            var appId = DB.Applications_CreateApplication(name).Value;
            RaftItems.WriteItem(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, "Deploy"), new Pipeline { Name = "Deploy", Stages = [new PipelineStage { Name = "Integration", Targets = [new PipelineStageTarget { ScriptId = "Deploy", EnvironmentName = name }] }] }.ToJson());
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Deploy", null);
            DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Deploy", null, null);
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetOrAddAnonymousRole(((int)BuildMasterSecuredTask.ViewApplication).ToString()).Value, null, appId, null, "G");
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetOrAddAnonymousRole(((int)BuildMasterSecuredTask.PromoteBuild).ToString()).Value, null, appId, environmentId, "G");
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowReleaseAndPackageDeploymentApi = true, ImpersonateUser = name }));
            var (client, _) = this.host.CreateClient();

            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["key"] = name, ["applicationName"] = name, ["releaseNumber"] = "1.0", ["packageNumber"] = "1", ["toStage"] = "Integration" });
            var response = await client.PostAsync("/api/releases/packages/deploy", form);

            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        }
    }
}
