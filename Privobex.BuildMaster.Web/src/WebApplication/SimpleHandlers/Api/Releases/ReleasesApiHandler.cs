using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.PageFree;
using static Privobex.BuildMaster.Data.Domains;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    /// <summary>
    /// The Release &amp; Build Deployment API, for keys that grant it: /api/releases (list), /create, /restore;
    /// /api/releases/packages (list), /create, /deploy, /reject, /deployments (list). Each reads its input class
    /// (query, form or JSON body) and answers with the JSON models; the work goes through the models the pages use.
    /// </summary>
    [RegexUrl("/api/releases", "(/.*)?")]
    internal sealed class ReleasesApiHandler : BuildMasterApiKeySecuredHandler
    {
        protected override async Task ProcessRequestAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            if (string.IsNullOrEmpty(apiKey.KeyText))
                throw new HttpException(403, "An API key is required to use the Release & Build Deployment API.");
            if (apiKey.Key == null || !((ApiKey)apiKey.Key).AllowReleaseAndPackageDeploymentApi)
                throw new HttpException(403, "The specified API key does not permit access to the Release & Build Deployment API.");

            HandleUserImpersonation(context, apiKey.Key);

            var request = context.Request;
            var endpoint = request.Url.AbsolutePath.Substring("/api/releases".Length).Trim('/').ToLowerInvariant();
            if (endpoint.EndsWith("create") || endpoint.EndsWith("deploy") || endpoint.EndsWith("reject") || endpoint.EndsWith("restore"))
                EnsureMethod(context, "POST", "PUT");

            object result;
            try
            {
                result = endpoint switch
                {
                    "" => ListReleases(ReleaseJsonModel.FromRequest(request)),
                    "create" => CreateRelease(ReleaseJsonModel.FromRequest(request)),
                    "restore" => await RestoreReleaseAsync(RestoreReleaseInput.FromRequest(request)),
                    "packages" => ListPackages(PackageJsonModel.FromRequest(request)),
                    "packages/create" => await CreatePackageAsync(PackageJsonModel.FromRequest(request)),
                    "packages/deploy" => await DeployPackageAsync(DeployPackageInput.FromRequest(request)),
                    "packages/reject" => await RejectPackageAsync(RejectPackageInput.FromRequest(request)),
                    "packages/deployments" => ListDeployments(DeploymentJsonModel.FromRequest(request)),
                    _ => throw new HttpException(404, "Invalid URL endpoint.")
                };
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                throw new HttpException(400, ex.Message);
            }

            context.Response.ContentType = "application/json";
            using (var writer = new System.IO.StreamWriter(output, PrivobexLib.UTF8Encoding, 4096, true))
                new JsonSerializer().Serialize(writer, result);
        }

        private static ReleaseJsonModel[] ListReleases(ReleaseJsonModel filter)
        {
            var deployables = DB.Releases_GetReleaseDeployables(null, null);
            return FindReleases(filter.ApplicationId, filter.ApplicationName, filter.Id, filter.Number, filter.Name)
                .Where(r => Is(filter.PipelineName, r.Pipeline_Name) && Is(filter.Status, ReleaseStatus.GetName(r.ReleaseStatus_Name)))
                .Where(r => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewReleases, applicationId: r.Application_Id))
                .Select(r => new ReleaseJsonModel(r, deployables.Where(d => d.Release_Id == r.Release_Id)))
                .ToArray();
        }

        private static ReleaseJsonModel CreateRelease(ReleaseJsonModel input)
        {
            var applicationId = (ApplicationCache.GetApplication(input.ApplicationId) ?? ApplicationCache.GetApplication(input.ApplicationName ?? string.Empty))?.Application_Id
                ?? throw new HttpException(404, "Application not found.");
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageReleases, applicationId: applicationId);

            var deployables = (input.Deployables ?? []).Select(d =>
            {
                var fromApplicationId = d.ApplicationName == null ? applicationId : ApplicationCache.GetApplication(d.ApplicationName)?.Application_Id;
                var deployable = DB.Applications_GetDeployables(fromApplicationId).FirstOrDefault(e => string.Equals(e.Deployable_Name, d.Name, StringComparison.OrdinalIgnoreCase))
                    ?? throw new HttpException(404, "Deployable " + d.Name + " not found.");
                return new ReleaseDeployable(deployable.Deployable_Id, fromApplicationId == applicationId ? null : fromApplicationId, d.Version);
            }).ToList();

            var number = API.Releases.CreateRelease(applicationId, input.PipelineName, input.Number, input.Name, input.Variables);
            API.Releases.UpdateReleaseDeployables(applicationId, number, deployables);
            return ToJson(GetRelease(applicationId, null, null, number, null));
        }

        private static async Task<ReleaseJsonModel> RestoreReleaseAsync(RestoreReleaseInput input)
        {
            var release = GetRelease(input.ApplicationId, input.ApplicationName, input.ReleaseId, input.ReleaseNumber, input.ReleaseName);
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Releases_ViewReleases, applicationId: release.Application_Id);
            if (release.ReleaseStatus_Name != ReleaseStatus.Cancelled)
                throw new HttpException(400, "Cannot restore a release that is not canceled.");

            await new DB.Context(false).Releases_UnCancelReleaseAsync(release.Application_Id, release.Release_Number);
            return ToJson(GetRelease(release.Application_Id, null, release.Release_Id, null, null));
        }

        private static PackageJsonModel[] ListPackages(PackageJsonModel filter)
        {
            return FindBuilds(filter.ApplicationId, filter.ApplicationName, filter.ReleaseId, filter.ReleaseNumber, filter.ReleaseName, filter.Id, filter.Number)
                .Where(b => (filter.PipelineId == null || b.Pipeline_Id == filter.PipelineId) && Is(filter.PipelineName, b.Pipeline_Name) && Is(filter.FurthestStage, b.Furthest_PipelineStage_Name))
                .Where(b => Is(filter.Status, BuildStatus.GetName(b.BuildStatus_Name)))
                .Select(b => new PackageJsonModel(b))
                .ToArray();
        }

        private static async Task<PackageJsonModel> CreatePackageAsync(PackageJsonModel input)
        {
            var release = GetRelease(input.ApplicationId, input.ApplicationName, input.ReleaseId, input.ReleaseNumber, input.ReleaseName);
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Builds_ManualCreateBuild, applicationId: release.Application_Id);

            var build = await BuildModel.CreateBuildAsync(release.Application_Id, release.Release_Number, input.Number, input.PipelineName, input.Variables, null);
            return new PackageJsonModel(build.Build);
        }

        /// <summary>
        /// Promotes the build to the stage named, or else to the stage after its furthest one (the first stage when it
        /// has none), and queues that stage's deployment for the service, as the deploy page does.
        /// </summary>
        private static async Task<DeploymentJsonModel> DeployPackageAsync(DeployPackageInput input)
        {
            var build = GetBuild(input.ApplicationId, input.ApplicationName, input.ReleaseId, input.ReleaseNumber, null, input.PackageId, input.PackageNumber);
            var model = new BuildModel(build);
            var pipeline = model.Pipeline ?? throw new HttpException(400, "Pipeline \"" + build.Pipeline_Name + "\" could not be loaded.");
            var stage = !string.IsNullOrEmpty(input.ToStage) ? pipeline.TryGetStage(input.ToStage)
                : build.Furthest_PipelineStage_Name == null ? pipeline.Stages.FirstOrDefault()
                : pipeline.TryGetNextStage(pipeline.TryGetStage(build.Furthest_PipelineStage_Name));
            if (stage == null)
                throw new HttpException(400, input.ToStage == null ? "The build has no next stage to deploy to." : "Pipeline \"" + pipeline.Name + "\" has no stage \"" + input.ToStage + "\".");

            // As the deploy page: the privilege in each environment the stage's targets name, else for the application.
            foreach (var environmentId in stage.Targets.Join(DB.Environments_GetEnvironments(), t => t.EnvironmentName, e => e.Environment_Name, (t, e) => (int?)e.Environment_Id, StringComparer.OrdinalIgnoreCase).DefaultIfEmpty(null))
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.PromoteBuild, applicationId: build.Application_Id, environmentId: environmentId);
            if (input.Force)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ForceBuild, applicationId: build.Application_Id);
            else if (await model.CanPromoteAsync(stage.Name) is { Success: false } refused)
                throw new HttpException(400, refused.FailureReason);

            var promotionId = await model.PromoteBuildAsync(stage.Name, null, input.Force);
            var executionId = await model.DeployBuildAsync(promotionId, input.Variables, input.StartTime);
            ServiceUtil.RunPromotionRequirementVerifierExecuter(build.Build_Id);
            return new DeploymentJsonModel(await DB.Executions_GetPipelineStageDeploymentExecutionAsync(executionId));
        }

        private static async Task<PackageJsonModel> RejectPackageAsync(RejectPackageInput input)
        {
            var build = GetBuild(input.ApplicationId, input.ApplicationName, input.ReleaseId, input.ReleaseNumber, input.ReleaseName, input.PackageId, input.PackageNumber);
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.RejectBuild, applicationId: build.Application_Id);

            await BuildModel.RejectAsync(build, null);
            return new PackageJsonModel(DB.Builds_GetBuildById(build.Build_Id));
        }

        private static DeploymentJsonModel[] ListDeployments(DeploymentJsonModel filter)
        {
            return FindBuilds(filter.ApplicationId, filter.ApplicationName, filter.ReleaseId, filter.ReleaseNumber, filter.ReleaseName, filter.BuildId, filter.BuildNumber)
                .SelectMany(b => DB.Builds_GetStageExecutions(b.Build_Id))
                .Where(e => (filter.Id == 0 || e.Execution_Id == filter.Id) && Is(filter.PipelineName, e.Pipeline_Name) && Is(filter.PipelineStageName, e.PipelineStage_Name))
                .Select(e => new DeploymentJsonModel(e))
                .Where(d => Is(filter.Status, d.Status))
                .ToArray();
        }

        private static IEnumerable<Releases_Extended> FindReleases(int? applicationId, string applicationName, int? releaseId, string releaseNumber, string releaseName)
        {
            return DB.Releases_GetReleases(null).Where(r =>
                (applicationId is not > 0 || r.Application_Id == applicationId) && Is(applicationName, r.Application_Name)
                && (releaseId is not > 0 || r.Release_Id == releaseId) && Is(releaseNumber, r.Release_Number) && Is(releaseName, r.Release_Name));
        }

        /// <summary>The release the input names by id, number or name (within the application it names).</summary>
        private static Releases_Extended GetRelease(int? applicationId, string applicationName, int? releaseId, string releaseNumber, string releaseName)
        {
            if (releaseId is not > 0 && string.IsNullOrEmpty(releaseNumber) && string.IsNullOrEmpty(releaseName))
                throw new HttpException(400, "A release (releaseId, releaseNumber or releaseName) is required.");

            return FindReleases(applicationId, applicationName, releaseId, releaseNumber, releaseName).FirstOrDefault()
                ?? throw new HttpException(404, "Release not found.");
        }

        private static IEnumerable<Builds_Extended> FindBuilds(int? applicationId, string applicationName, int? releaseId, string releaseNumber, string releaseName, int? buildId, string buildNumber)
        {
            return DB.Builds_GetBuilds(null).Where(b =>
                (applicationId is not > 0 || b.Application_Id == applicationId) && Is(applicationName, b.Application_Name)
                && (releaseId is not > 0 || b.Release_Id == releaseId) && Is(releaseNumber, b.Release_Number) && Is(releaseName, b.Release_Name)
                && (buildId is not > 0 || b.Build_Id == buildId) && Is(buildNumber, b.Build_Number))
                .Where(b => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewApplication, applicationId: b.Application_Id));
        }

        /// <summary>The build the input names by id, or by number within the release it names.</summary>
        private static Builds_Extended GetBuild(int? applicationId, string applicationName, int? releaseId, string releaseNumber, string releaseName, int? buildId, string buildNumber)
        {
            if (buildId is not > 0 && (string.IsNullOrEmpty(buildNumber) || (releaseId is not > 0 && string.IsNullOrEmpty(releaseNumber) && string.IsNullOrEmpty(releaseName))))
                throw new HttpException(400, "A build (packageId, or packageNumber and its release) is required.");
            if (buildId is not > 0)
                GetRelease(applicationId, applicationName, releaseId, releaseNumber, releaseName);

            return FindBuilds(applicationId, applicationName, releaseId, releaseNumber, releaseName, buildId, buildNumber).FirstOrDefault()
                ?? throw new HttpException(404, "Build not found.");
        }

        private static ReleaseJsonModel ToJson(Releases_Extended release) => new ReleaseJsonModel(release, DB.Releases_GetReleaseDeployables(release.Application_Id, release.Release_Id));

        private static bool Is(string wanted, string value) => string.IsNullOrEmpty(wanted) || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);
    }
}
