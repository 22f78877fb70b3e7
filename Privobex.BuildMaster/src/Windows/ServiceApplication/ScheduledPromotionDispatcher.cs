using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DataModels;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Runs the promotions scheduled at /builds/promote/schedule once their time has passed and the build may be
/// promoted to the stage (all its approvals received): the build is promoted, the stage's deployment queued
/// for the execution dispatcher (the promotion removes the schedule). A promotion that may not happen yet waits.
/// </summary>
public sealed class ScheduledPromotionDispatcher() : TaskRunner(TaskRunnerNames.ScheduledPromotionDispatcher, TimeSpan.FromMinutes(1))
{
    public override async Task RunAsync(CancellationToken cancellationToken)
    {
        foreach (var scheduled in DB.Promotions_GetScheduled(Before_Date: DateTime.UtcNow))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var model = new BuildModel(scheduled.Build_Id);
                if (!(await model.CanPromoteAsync(scheduled.PipelineStage_Name).ConfigureAwait(false)).Success)
                    continue;

                var promotionId = await model.PromoteBuildAsync(scheduled.PipelineStage_Name, scheduled.Comments_Text ?? "Scheduled promotion.").ConfigureAwait(false);
                await model.DeployBuildAsync(promotionId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, $"Scheduled promotion of build {scheduled.Build_Number} to {scheduled.PipelineStage_Name} failed: {ex.Message}", "Service", ex.ToString(), ex);
            }
        }
    }
}
