/*
 * Decides whether the current execution redeploys an older build. It is true when a later build of
 * the same application has already completed promotion to the stage being executed. A build is
 * later if it has a higher release sequence, or the same release with a higher build sequence.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions._FromPredicates;

[ScriptAlias("IsRollback")]
[Description("true if a build from an earlier release is redeployed to a stage")]
[Privobex.Documentation.Tag("executions")]
public sealed class IsRollbackVariableFunction : ScalarVariableFunction
{
    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

        var build = DB.Builds_GetBuildById(bmContext.BuildId);
        var currentBuildNumber = build.Build_Sequence;
        var allBuilds = DB.Builds_GetBuilds(bmContext.ApplicationId);
        var currentReleaseNumber = DB.Releases_GetReleaseSlim(bmContext.ApplicationId, build.Release_Number).Release_Sequence;
        var execution = DB.Builds_GetPipelineStageTargetExecution(context.ExecutionId);

        var laterBuilds = allBuilds.Where(b =>
        {
            // A build with no release sequence counts as release 0.
            long buildReleaseNumber = b.Release_Sequence ?? 0;
            // Example: the current build is release 2, build 5. A build in release 3, or release 2
            // build 6, is later; release 2 build 4 is not.
            return buildReleaseNumber > currentReleaseNumber || (buildReleaseNumber == currentReleaseNumber && b.Build_Sequence > currentBuildNumber);
        });

        foreach (var laterBuild in laterBuilds)
        {
            // Promotions are queried once per later build, and the search returns at the first
            // match.
            var findStageNames = DB.Builds_GetPromotions(laterBuild.Build_Id);

            foreach (var promotion in findStageNames)
            {
                // Stage names are compared exactly, including case. Only a promotion whose status
                // is Completed counts.
                if (promotion.PipelineStage_Name == execution.PipelineStage_Name && promotion.PromotionStatus_Name == "Completed")
                    return true;
            }
        }
        return false;
    }
}
