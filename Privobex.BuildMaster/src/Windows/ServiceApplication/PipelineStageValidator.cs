using System.Collections.Concurrent;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DataModels;
using Privobex.Diagnostics;
using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Verifies the custom promotion requirements of the stages of a build's pipeline (the build the web application's
/// RunPromotionRequirementVerifierExecuterMessage names, or every active build on its own time): each requirement's
/// status is recorded as the build's automatic approval of it ("met", "not met" or "not applicable", with the
/// requirement's description), which the promote page and the build's promotion read.
/// </summary>
public sealed class PipelineStageValidator(TimeSpan throttle) : TaskRunner(TaskRunnerNames.PipelineStageValidator, throttle)
{
    private const string AutomaticRequirementType = "A";
    private readonly ConcurrentQueue<int> requested = new();

    /// <summary>Verifies the build's requirements now (every active build's when none is named).</summary>
    public void Verify(int? buildId)
    {
        if (buildId != null)
            this.requested.Enqueue(buildId.Value);
        this.Trigger();
    }

    public override async Task RunAsync(CancellationToken cancellationToken)
    {
        var buildIds = new List<int>();
        while (this.requested.TryDequeue(out var id))
            buildIds.Add(id);
        if (buildIds.Count == 0)
            buildIds = DB.Builds_GetBuilds(null, null, Domains.BuildStatus.Active).Select(b => b.Build_Id).ToList();

        foreach (var buildId in buildIds.Distinct())
        {
            cancellationToken.ThrowIfCancellationRequested();
            var model = new BuildModel(buildId);
            if (model.Pipeline == null)
                continue;

            var build = model.Build;
            var received = DB.Promotions_GetApprovalsReceived(buildId, null).Where(a => a.RequirementType_Code == AutomaticRequirementType).ToList();
            foreach (var stage in model.Pipeline.Stages)
            {
                for (int i = 0; i < stage.Gate.AutomaticApprovals.Count; i++)
                {
                    var requirement = stage.Gate.AutomaticApprovals[i];
                    string state, description;
                    try
                    {
                        var status = await requirement.GetStatusAsync(new PromotionContext(build.Application_Id, build.Release_Number, build.Build_Number, null, null, build.Release_Id)).ConfigureAwait(false);
                        state = status.State == PromotionRequirementState.NotApplicable ? "not applicable" : status.IsMet ? "met" : "not met";
                        description = status.Description.ToString();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(MessageLevel.Warning, $"Requirement \"{requirement.GetDescription()}\" of stage {stage.Name} could not be verified for build {build.Build_Number}: {ex.Message}", "Service", ex.ToString(), ex);
                        (state, description) = ("not met", requirement.GetDescription().ToString() + ": " + ex.Message);
                    }

                    foreach (var old in received.Where(a => string.Equals(a.PipelineStage_Name, stage.Name, StringComparison.OrdinalIgnoreCase) && a.Original_Requirement_Id == i))
                        DB.Promotions_DeleteApproval(old.Approval_Id);
                    DB.Promotions_AddApproval(buildId, stage.Name, i, AutomaticRequirementType, null, description, state);
                }
            }
        }
    }
}
