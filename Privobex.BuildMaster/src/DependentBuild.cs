/*
 * Turns a deployable's reference to another release into a read-only snapshot of that release. The
 * DependentRelease constructor copies the referenced application and release fields, loads the
 * pipeline only when one is named, then queries the release's active builds and wraps each one in
 * a DependentBuild. Each build's furthest stage name is matched to the loaded pipeline's stages
 * ignoring case, so a build gets a null stage when there is no pipeline or no stage with that
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;

namespace Privobex.BuildMaster
{
    public sealed class DependentBuild
    {
        internal DependentBuild(Builds_Extended build, PipelineStage stage)
        {
            this.BuildNumber = build.Build_Number;
            this.LatestPromotionId = build.Latest_Promotion_Id;
            this.LatestPipelineStage = stage;
        }

        public string BuildNumber { get; }
        public int? LatestPromotionId { get; }
        public PipelineStage LatestPipelineStage { get; }
    }

    public sealed class DependentRelease
    {
        internal DependentRelease(ReleaseDeployables_Extended deployable, Context db)
        {
            // Referenced_Application_Id must have a value here, since reading .Value on an empty
            // nullable throws InvalidOperationException.
            this.ApplicationId = deployable.Referenced_Application_Id.Value;
            this.ApplicationName = deployable.Referenced_Application_Name;
            this.ReleaseNumber = deployable.Referenced_Release_Number;
            this.ReleaseName = deployable.Referenced_Release_Name;

            var releasePipeline = deployable.Referenced_Pipeline_Name;
            // With no pipeline name, Pipeline stays null and the ?. in the query below gives every
            // build a null stage.
            if (releasePipeline != null)
            {
                this.Pipeline = Pipelines.Pipeline.LoadFromRaft(RaftItemId.TryParse(Privobex.Extensibility.RaftRepositories.RaftItemType.Pipeline, this.ApplicationId, releasePipeline)).Pipeline;
            }

            // ToList runs the query once, inside the constructor while db is at hand, so later
            // reads of Builds never query again.
            this.Builds = (from b in db.Builds_GetBuildsForRelease(deployable.Referenced_Release_Id, ReleaseCreationType.Active)
                           let stage = this.Pipeline?.Stages.FirstOrDefault(s => string.Equals(s.Name, b.Furthest_PipelineStage_Name, System.StringComparison.OrdinalIgnoreCase))
                           select new DependentBuild(b, stage)).ToList();
        }

        public int ApplicationId { get; }
        public string ApplicationName { get; }
        public string ReleaseNumber { get; }
        public string ReleaseName { get; }
        public Pipeline Pipeline { get; }
        public IReadOnlyList<DependentBuild> Builds { get; }
    }
}
