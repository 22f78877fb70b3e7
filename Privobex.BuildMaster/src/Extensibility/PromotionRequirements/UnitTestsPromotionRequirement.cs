/*
 * Implements a promotion requirement that checks the unit test results recorded for a build.
 * GetStatusAsync loads the build's stage target executions and keeps only the latest one per stage
 * and target index. It then gathers those executions' test results, optionally limited to one test
 * group. Finally it counts passed and inconclusive results to choose Passed, Failed or Pending.
 * GetDescription gives the static wording of the requirement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Unit Tests")]
    [Description("Verifies that unit tests have passed in the last execution.")]
    [Browsable(false)]
    [Obsolete("Replaced by specialized automated check")]
    [PersistFrom("Privobex.BuildMaster.Extensibility.PromotionRequirements.UnitTestsPromotionRequirement,BuildMasterExtensions")]
    public sealed class UnitTestsPromotionRequirement : PromotionRequirement
    {
        [Persistent]
        [DisplayName("Unit test group")]
        [PlaceholderText("all groups")]
        public string? TestGroupName { get; set; }
        [Persistent]
        [DisplayName("Treat inconclusive as failure")]
        public bool InconclusiveIsFailure { get; set; }

        /// <summary>
        /// Returns Pending when there are no executions or no results. Otherwise it returns Passed
        /// only if every result counts as passing, and inconclusive results count as passing unless
        /// InconclusiveIsFailure is set.
        /// </summary>
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            var results = new List<BuildTestResults_Extended>();

            using (var db = new Context())
            {
                var executions = await db.Builds_GetStageTargetExecutionsAsync(context.ApplicationId, context.ReleaseNumber, context.BuildNumber, null); // this data layer also takes a build id
                if (executions.Count == 0)
                    return new PromotionRequirementStatus(PromotionRequirementState.Pending, "There was no previous execution.");

                // Grouping by stage name and target index and taking the highest Execution_Id
                // keeps only the latest run of each target, so a rerun replaces earlier results
                // instead of adding to them. Example: executions 5 and 9 on the same stage and
                // index leave only 9.
                var mostRecent = executions
                    .GroupBy(e => (stage: e.PipelineStage_Name, index:e.PipelineStageTarget_Index))
                    .Select(g => g.OrderByDescending(e => e.Execution_Id).First());

                foreach (var exec in mostRecent)
                {
                    // An empty TestGroupName is passed to the query as null instead of as an empty
                    // group name.
                    results.AddRange(await db.BuildTestResults_GetTestResultsAsync(exec.Execution_Id, AH.NullIf(this.TestGroupName, string.Empty)));
                }
            }

            if (results.Count == 0)
            {
                if (string.IsNullOrEmpty(this.TestGroupName))
                    return new PromotionRequirementStatus(PromotionRequirementState.Pending, new RichDescription("No unit tests were run."));
                else
                    return new PromotionRequirementStatus(PromotionRequirementState.Pending, new RichDescription("No unit tests in the ", new Hilite(this.TestGroupName), " were run."));
            }

            // Status codes are compared exactly: 'I' counts as inconclusive and 'P' as passed, and
            // any other code counts against the pass total.
            int inconclusive = results.Count(t => t.TestStatus_Code == "I");
            int passed = results.Count(t => t.TestStatus_Code == "P");

            // The denominator excludes inconclusive results. Example: 7 passed, 2 inconclusive and
            // 1 other out of 10 results shows as 7/8.
            var desc = new RichDescription(
                new Hilite(passed.ToString()),
                "/",
                new Hilite((results.Count - inconclusive).ToString()),
                " unit tests",
                string.IsNullOrEmpty(this.TestGroupName) ? string.Empty : (object)new object[] { "for ", new Hilite(this.TestGroupName) },
                " have passed."
             );

            if (inconclusive != 0)
            {
                desc.AppendContent(" (", new Hilite(inconclusive.ToString()), inconclusive == 1 ? " test was" : " tests were", " inconclusive.)");
            }

            // Example with 10 results: 7 passed and 2 inconclusive gives 9, which is less than 10,
            // so it fails. With 9 passed and 1 inconclusive, 10 >= 10 passes, but setting
            // InconclusiveIsFailure makes it 9 < 10, which fails.
            bool passRequirement = (passed + (!this.InconclusiveIsFailure ? inconclusive : 0)) >= results.Count;

            return new PromotionRequirementStatus(passRequirement ? PromotionRequirementState.Passed : PromotionRequirementState.Failed, desc);
        }
        public override RichDescription GetDescription()
        {
            if (string.IsNullOrEmpty(this.TestGroupName))
                return new RichDescription("All unit tests have passed.");
            else
                return new RichDescription("All unit tests in the ", new Hilite(this.TestGroupName), " group have passed.");
        }
    }
}
