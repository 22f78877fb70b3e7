/*
 * Blocks promotion unless the build being promoted came from a Git branch that matches BranchName,
 * which is either an exact name or a prefix ending in an asterisk. GetStatusAsync first checks
 * that the application has a Git source, then reads the build's branch and compares the names
 * without regard to case.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Git Branch")]
    [Description("Ensures build is using a specific branch or pattern.")]
    public sealed class GitBranchPromotionRequirement : PromotionRequirement
    {
        [Required]
        [Persistent]
        [DisplayName("Branch")]
        [Privobex.Documentation.PlaceholderText("e.g. \"master\" or \"releases/*\"")]
        public string BranchName { get; set; }

        public override RichDescription GetDescription()
        {
            return new RichDescription("Ensure the application was built from the ", new Hilite(this.BranchName), " branch.");
        }
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            var app = ApplicationCache.GetApplication(context.ApplicationId);
            // HasFlag means Git only needs to be one of the application's configured sources, not
            // the only one.
            if (!app.ApplicationConfiguration.Sources.HasFlag(Applications.ApplicationSources.Git))
                return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(app.Application_Name), " does not have any Git connections configured."));

            var build = await BuildMaster.Data.DB.Builds_GetBuildAsync(context.ApplicationId, AH.NullIf(context.ReleaseNumber, string.Empty), context.BuildNumber);
            // If the build can't be found, buildBranch is null and the result is the same as for a
            // build made from no branch.
            var buildBranch = build?.GitBranch_Name;

            if (string.IsNullOrWhiteSpace(buildBranch))
                return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription("Was not built from a git branch."));

            bool matches;
            if (this.BranchName?.EndsWith("*") == true)
                matches = buildBranch.StartsWith(this.BranchName.Substring(0, this.BranchName.Length - 1), StringComparison.OrdinalIgnoreCase);
            else
                matches = buildBranch.Equals(this.BranchName, StringComparison.OrdinalIgnoreCase);

            if (!matches)
                return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription("Was not built from the ", new Hilite(this.BranchName), " branch."));

            return new PromotionRequirementStatus(PromotionRequirementState.Passing, new RichDescription("Was built from the ", new Hilite(this.BranchName), " branch."));
        }
    }
}
