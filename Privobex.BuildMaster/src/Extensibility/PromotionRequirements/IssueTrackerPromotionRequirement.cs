/*
 * Decides whether a release's issues allow a promotion. It checks that the application's issues
 * have been synchronized, then loads the release's issues from the database and passes only if
 * each issue's status text is among the configured statuses. GetDescription renders the same
 * configured statuses as a summary.
 */
using System;
using System.Collections.Generic;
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
    [DisplayName("Issues in Status")]
    [Description("Verifies that issues are in a certain status before a promotion to the pipeline stage.")]
    [PersistFrom("Privobex.BuildMaster.Extensibility.PromotionRequirements.IssueTrackerPromotionRequirement,BuildMasterExtensions")]
    [Obsolete("Replaced by specialized automated check")]
    [Browsable(false)]
    public sealed class IssueTrackerPromotionRequirement : PromotionRequirement
    {
        /// <summary>
        /// Entries are matched without regard to case, so values that differ only in case collapse
        /// into one set entry.
        /// </summary>
        [Persistent]
        [DisplayName("Required status")]
        [PlaceholderText("any status")]
        public string[] RequiredStatuses { get; set; }

        /// <summary>
        /// Passes only when every issue's tracker status is in RequiredStatuses; the status
        /// comparison ignores case.
        /// </summary>
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            // The using declaration disposes the context when the method exits, including on each
            // early return.
            using var db = new Context();

            // This runs before the empty-release check, so an application that has never
            // synchronized cannot pass as having no issues.
            if (!ApplicationCache.GetApplication(context.ApplicationId).Issues_LastSynchronized_Date.HasValue)
                return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, "Issues have not yet been synchronized with the application's issue tracker.");

            var allIssues = await db.Issues_GetIssuesAsync(context.ApplicationId, context.ReleaseId);
            // This check comes before the configuration check, so a release with no issues passes
            // whatever RequiredStatuses holds.
            if (allIssues.Count == 0)
                return new PromotionRequirementStatus(PromotionRequirementState.Compliant, "There are no issues for this release.");

            // A null or empty configuration means any status is accepted, so the check reports
            // compliant.
            var requiredStatuses = new HashSet<string>(this.RequiredStatuses ?? [], StringComparer.OrdinalIgnoreCase);
            if (!requiredStatuses.Any())
                return new PromotionRequirementStatus(PromotionRequirementState.Compliant, "There are no required issue statuses configured.");

            // An issue with a null status text never matches.
            int matchingIssues = allIssues.Count(i => requiredStatuses.Contains(i.IssueTracker_IssueStatus_Text));

            // If 3 of 4 issues match, the result is noncompliant with the text "3/4 issues are …".
            // Statuses are lowercased only for display.
            return new PromotionRequirementStatus(
                matchingIssues >= allIssues.Count ? PromotionRequirementState.Compliant : PromotionRequirementState.Noncompliant,
                new RichDescription(new Hilite(matchingIssues.ToString()), "/", new Hilite(allIssues.Count.ToString()), " issues are ", FormatFriendlyList(requiredStatuses.Select(s => s.ToLowerInvariant())), ".")
            );
        }
        public override RichDescription GetDescription()
        {
            // Unlike GetStatusAsync, this does not deduplicate the statuses, so case variants of
            // one status each appear in the list.
            return new RichDescription("All issues are ", FormatFriendlyList((this.RequiredStatuses ?? []).Select(s => s.ToLowerInvariant())), ".");
        }
    }
}
