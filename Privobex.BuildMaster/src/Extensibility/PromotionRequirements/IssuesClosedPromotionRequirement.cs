/*
 * Defines a promotion requirement that passes only when every issue recorded for the release is
 * closed, after first checking that the application's issues have been synchronized at least once.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.Documentation;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

#pragma warning disable CS0618 // Type or member is obsolete

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Issues Closed")]
    [Description("Verifies that all issues are closed before a promotion to the pipeline stage.")]
    [PersistFrom("Privobex.BuildMaster.Extensibility.PromotionRequirements.IssuesClosedPromotionRequirement,BuildMasterExtensions")]
    [Obsolete("Replaced by specialized automated check")]
    [Browsable(false)]
    public sealed class IssuesClosedPromotionRequirement : PromotionRequirement
    {
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            using var db = new Context();

            // Without a synchronization date the requirement is noncompliant, whatever issues are
            // stored.
            if (!ApplicationCache.GetApplication(context.ApplicationId).Issues_LastSynchronized_Date.HasValue)
                return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, "Issues have not yet been synchronized with the application's issue tracker.");

            var allIssues = await db.Issues_GetIssuesAsync(context.ApplicationId, context.ReleaseId);
            if (allIssues.Count == 0)
                return new PromotionRequirementStatus(PromotionRequirementState.Compliant, "There are no issues for this release.");

            // Closed_Indicator is cast to bool. For example, 3 closed out of 5 gives "3/5 issues
            // are closed." and Noncompliant, while 5 of 5 gives Compliant.
            int closedIssues = allIssues.Count(i => (bool)i.Closed_Indicator);

            return new PromotionRequirementStatus(
                closedIssues >= allIssues.Count ? PromotionRequirementState.Compliant : PromotionRequirementState.Noncompliant,
                new RichDescription(new Hilite(closedIssues.ToString()), "/", new Hilite(allIssues.Count.ToString()), " issues are closed.")
            );
        }
        public override RichDescription GetDescription()
        {
            return new RichDescription("All issues are closed.");
        }
    }
}
