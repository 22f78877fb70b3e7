/*
 * Blocks promotion until another application's latest release has a build that has completed a
 * named stage of a named pipeline. GetStatusAsync resolves the application and the pipeline by
 * name from the caches, picks the newest release that isn't cancelled, loads that release's
 * furthest build and searches the build's promotions for one to the stage. Each lookup that finds
 * nothing returns Waiting with a message naming what is missing, so only a completed promotion
 * gives Passing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Other Pipeline Status")]
    [Description("Ensures a pipeline stage of another application has been completed.")]
    public sealed class PipelineStagePromotionRequirement : PromotionRequirement
    {
        [Required]
        [Persistent]
        [DisplayName("Application")]
        [Privobex.Web.SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
        public string ApplicationName { get; set; }
        [Required]
        [Persistent]
        [DisplayName("Pipeline")]
        [Privobex.Web.SuggestableValue(typeof(PipelineNameSuggestionProvider))]
        public string PipelineName { get; set; }
        /// <summary>
        /// Unlike the application and pipeline names, this has no suggestion provider, and it is
        /// matched without regard to case.
        /// </summary>
        [Required]
        [Persistent]
        [DisplayName("Pipeline Stage")]
        public string PipelineStageName { get; set; }
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            Pipelines.PipelineLoadResults pipeline;
            // One database context serves the release, build and promotion queries, and it is
            // disposed on every return path below.
            using (var db = new BuildMaster.Data.DB.Context())
            {
                var appId = Privobex.BuildMaster.ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
                if (appId == null)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription("No application with the name ", new Hilite(this.ApplicationName), " was found."));

                // Exists is read straight after the lookup, so the returned result reports a
                // missing pipeline through that flag rather than by being null.
                pipeline = BuildMaster.Pipelines.PipelineCache.GetPipeline((ApplicationId)appId, this.PipelineName);
                if (!pipeline.Exists)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription("No pipeline with the name ", new Hilite(this.PipelineName), " was found in the application ", new Hilite(ApplicationName), "."));

                var releases = await db.Releases_GetReleasesSlimAsync(appId).ConfigureAwait(false);
                // Sorting by Release_Sequence descending and skipping Cancelled picks the newest
                // release still in play. For sequences 3 (Cancelled), 2 and 1, release 2 is
                // chosen.
                var latestRelease = releases.OrderByDescending(r => r.Release_Sequence).Where(r => r.ReleaseStatus_Name != "Cancelled").FirstOrDefault();
                if (latestRelease == null)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription("There is no latest release for the application ", new Hilite(this.ApplicationName), "."));

                // Only the release's furthest build is checked, not every build in the release.
                // A missing build gives Waiting.
                var build = await db.Builds_GetBuildAsync(appId, latestRelease.Release_Number, latestRelease.Furthest_Build_Number).ConfigureAwait(false);
                if (build == null)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.ApplicationName), " release ", new Hilite(latestRelease.Release_Number), " has no builds yet."));
                // The pipeline name must equal the cached pipeline's Name exactly, while the stage
                // name is compared without regard to case; the first matching promotion is used.
                var promotion  = (await db.Builds_GetPromotionsAsync(build.Build_Id).ConfigureAwait(false)).FirstOrDefault(p => p.Pipeline_Name == pipeline.Name && p.PipelineStage_Name.Equals(this.PipelineStageName, StringComparison.OrdinalIgnoreCase));
                if (promotion == null)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.ApplicationName), " release ", new Hilite(latestRelease.Release_Number), " build ", new Hilite("#" + latestRelease.Furthest_Build_Number), " has not yet reached ", new Hilite(this.PipelineStageName), "."));

                // Any status other than exactly "Completed" keeps the requirement Waiting, and
                // that status is shown in the message.
                if (promotion.PromotionStatus_Name != "Completed")
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.ApplicationName), " release ", new Hilite(latestRelease.Release_Number), " build ", new Hilite("#" + latestRelease.Furthest_Build_Number), " is ", new Hilite(promotion.PromotionStatus_Name), " for ", new Hilite(this.PipelineStageName), "."));

                return new PromotionRequirementStatus(PromotionRequirementState.Passing, new RichDescription(new Hilite(this.ApplicationName), " release ", new Hilite(latestRelease.Release_Number), " build ", new Hilite("#" + latestRelease.Furthest_Build_Number), " completed ", new Hilite(this.PipelineStageName), " on ", new Hilite(BuildMaster.Web.WUtil.FormatUtcDateTime(promotion.Promoted_Date)), "."));
            }
        }

        public override RichDescription GetDescription()
        {
            // Built only from the three settings, so the description can be shown without any
            // database or cache lookup.
            return new RichDescription("The latest release of ", new Hilite(this.ApplicationName), " has completed the ", new Hilite(this.PipelineStageName), " stage of the ", new Hilite(this.PipelineName), " pipeline.");
        }
    }
}
