/*
 * Reacts to an added approval by reading the approval row by its ID, resolving its application's
 * pipeline from the cache and confirming that the approval's stage name is a stage of that
 * pipeline. Only when all three are found does it build a build-details link, a subject and a
 * placeholder map, and pass them to the base class's template mailer.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Pipelines;
using Privobex.Diagnostics;
using Privobex.Extensibility;


namespace Privobex.BuildMaster.Extensibility.EventListeners.Approvals;


/// <summary>
/// Emails the template recipients when an approval is added, after checking the approval, its
/// pipeline and its stage exist.
/// </summary>
[DisplayName("Email Notification: Approval Received")]
[Description("Sends an email when a user approves a build for promotion.")]
[EventListenerProperties(RequiresManageAllPrivileges = false)]
public sealed class ApprovalReceivedEventListener : EmailEventListenerBase<BuildApprovalAddedEvent>
{
    /// <summary>
    /// All work here is synchronous, and each path, whether it sends or not, returns an already
    /// completed task.
    /// </summary>
    public override Task EventOccurredAsync(BuildApprovalAddedEvent eventDetails)
    {
        // Failures below are logged and the event is dropped, so a bad approval never throws out
        // of the listener.
        var approval = DB.Promotions_GetApprovalsReceived(null, null, eventDetails.ApprovalId).FirstOrDefault();
        if (approval == null)
        {
            this.LogError($"Error sending approval received notification in event listener - invalid approval (ID={eventDetails.ApprovalId}).");
            return Task.CompletedTask;
        }

        if (approval.Pipeline_Name == null)
        {
            this.LogError($"Release for approval (ID={approval.Approval_Id} does not have a pipeline.");
            return Task.CompletedTask;
        }

        // This call is reached only with a non-null pipeline name, because of the check above.
        var pipeline = PipelineCache.GetPipeline(approval.Application_Id, approval.Pipeline_Name);

        var stage = pipeline.Pipeline.Stages.TryGetStage(approval.PipelineStage_Name);
        if (stage == null)
        {
            this.LogError($"Invalid pipeline stage \"{approval.PipelineStage_Name}\" for approval (ID={approval.Approval_Id}).");
            return Task.CompletedTask;
        }

        // For example, application 3 and build 17 give the base URL followed by
        // /applications/3/builds/build?buildId=17.
        var url = $"{BuildMasterConfig.System.BaseUrl}/applications/{approval.Application_Id}/builds/build?buildId={approval.Build_Id}";

        string subject = $"Approval Received for {approval.PipelineStage_Name} - {approval.Application_Name} Release {approval.Release_Name}, Build {approval.Build_Number}";

        // The keys are the placeholder names the template fills in, and the approved stage's name
        // goes under NextEnvironmentName.
        this.SendEmailFromTemplate(
            subject,
            new Dictionary<string, string>()
            {
                {"ApprovalUser", approval.User_Name },
                {"NextEnvironmentName", approval.PipelineStage_Name },
                {"BuildDetailsUrl", url},
                {"ApplicationName", approval.Application_Name },
                {"ReleaseName", approval.Release_Name },
                {"BuildNumber", approval.Build_Number}
            }
        );
        return Task.CompletedTask;
    }
}
