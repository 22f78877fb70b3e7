#nullable enable
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Pipelines;

namespace Privobex.BuildMaster;

public static partial class API
{
    public static class Builds
    {
        /// <summary>
        /// Creates a build of the release with the given variables (numbered by the build importer when it
        /// provides a number and none is requested, as the scheduled builds are), promotes it to the first
        /// stage of its pipeline and deploys it there (at executionStartDate, or now). With no stage in the
        /// pipeline the build is only created.
        /// </summary>
        public static CreatedBuild CreateAndPromoteBuild(int applicationId, string releaseNumber, string? buildNumber, IDictionary<string, string>? variables, string? buildImporterConfiguration, DateTime? executionStartDate)
        {
            if (string.IsNullOrEmpty(buildNumber) && !string.IsNullOrEmpty(buildImporterConfiguration)
                && Util.Persistence.DeserializeFromPersistedObjectXml(buildImporterConfiguration) is ICustomBuildNumberProvider numberProvider)
                buildNumber = numberProvider.BuildNumber;

            var build = BuildModel.CreateBuild(applicationId, releaseNumber, buildNumber, null, variables, null);
            var firstStage = build.Pipeline?.Stages.FirstOrDefault();
            if (firstStage == null)
                return new CreatedBuild(build.BuildId, applicationId, releaseNumber, build.Build.Build_Number);

            var promotionId = build.PromoteBuild(firstStage.Name);
            var executionId = build.DeployBuild(promotionId, null, executionStartDate);
            return new CreatedBuild(build.BuildId, applicationId, releaseNumber, build.Build.Build_Number, firstStage.Name, promotionId, executionId);
        }

        /// <summary>
        /// Deploys the promotion's stage again (at startDate, or now) with the given deployment variables,
        /// and returns the ids of the executions created: the stage deployment, which runs each of the
        /// stage's targets.
        /// </summary>
        public static IList<int> CreateExecutionsForStagePromotion(int? promotionId, PipelineStage stage, DateTime? startDate, IDictionary<string, string>? variables)
        {
            var promotion = Data.DB.Builds_GetPromotion(promotionId) ?? throw new ArgumentException($"Promotion {promotionId} does not exist.", nameof(promotionId));
            if (!string.Equals(promotion.PipelineStage_Name, stage.Name, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"Promotion {promotionId} is to stage {promotion.PipelineStage_Name}, not {stage.Name}.", nameof(stage));

            return [new BuildModel(promotion.Build_Id).DeployBuild(promotion.Promotion_Id, variables, startDate)];
        }
    }
}
