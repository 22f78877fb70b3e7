/*
 * Turns a finished stage execution into an approval request for the stage after it. It loads the
 * execution record and stops on a rejected build or on a missing pipeline, current stage or next
 * stage. It then asks a BuildModel for the next stage's approval status. When some approvals are
 * pending, it combines the configured addresses with the emails of pending approvers according to
 * Behavior, stores the result in EmailAddresses and sends through the base class's template
 * mailer. GetCustomDescription renders the same Behavior choice as text.
 */
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Extensibility;
using System.ComponentModel;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Diagnostics;
using Privobex.Extensibility.UserDirectories;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Extensibility.EventListeners.Approvals;

/// <summary>
/// On a completed stage execution, emails approvers of the next stage whose approvals are still
/// outstanding.
/// </summary>
[DisplayName("Email Notification: Approval Required")]
[Description("Sends an email to the appropriate users that their approval is required.")]
[EventListenerProperties(RequiresManageAllPrivileges = false)]
public sealed class ApprovalRequiredEventListener : EmailEventListenerBase<ExecutionCompleteEvent>
{
    [Persistent]
    [Browsable(false)]
    public bool SendToAllApprovalUsers { get; set; } = true;

    /// <summary>
    /// This property has no initializer, so a new listener starts at AllUsers, the enum's zero
    /// value.
    /// </summary>
    [Persistent]
    [DisplayName("Email behavior")]
    public EmailBehavior Behavior { get; set; }

    /// <summary>
    /// Early returns send nothing; the not-found cases are logged, while the already-approved and
    /// no-approver cases return silently.
    /// </summary>
    public override async Task EventOccurredAsync(ExecutionCompleteEvent eventDetails)
    {
        var buildExec = DB.Builds_GetPipelineStageTargetExecution(eventDetails.ExecutionId);
        if(buildExec == null)
        {
            this.LogError($"Error sending approval required notification in {this.GetType().Name} - build execution {eventDetails.ExecutionId} not found for application (ID={eventDetails.ApplicationId}).");
            return;
        }

        // A build rejected after the execution finished needs no approval request.
        if(buildExec.BuildStatus_Name == "Rejected")
        {
            this.LogDebug($"Build {GetBuildInfoSummary(buildExec)} was rejected since the last {this.GetType().Name} event; not sending approval required notification.");
            return;
        }

        if(buildExec.Pipeline_Name == null)
        {
            this.LogError($"Release {buildExec.Release_Number} of {buildExec.Application_Name} does not have a pipeline.");
            return;
        }
        // Pipeline_Name is non-null here because of the check above.
        var pipeline = PipelineCache.GetPipeline(buildExec.Application_Id, buildExec.Pipeline_Name);

        var currentStage = pipeline.Pipeline.Stages.TryGetStage(buildExec.PipelineStage_Name);
        if(currentStage == null)
        {
            Logger.Debug($"Cannot find stage {buildExec.PipelineStage_Name} for build {GetBuildInfoSummary(buildExec)}, therefore not sending approval required notification.");
            return;
        }

        // The result is null when there is no stage after the current one, which ends the
        // notification.
        var nextStage = pipeline.Pipeline.TryGetNextStage(currentStage);
        if (nextStage == null)
        {
            Logger.Debug("Build " + GetBuildInfoSummary(buildExec) + " has no next stage, therefore not sending approval required notification.");
            return;
        }

        var build = new BuildModel(buildExec.Build_Id);
        // The approval status is read for the next stage, not for the one that just completed.
        var approvalStatus = await build.GetApprovalStatusAsync(nextStage);

        if (approvalStatus.AreAllApprovalsReceived)
        {
            // all approvals are already received for this stage, so just continue along
            return;
        }

        // A stage with no user or group approvals configured has nobody to notify.
        if(approvalStatus.UserApprovals.Count == 0 && approvalStatus.GroupApprovals.Count == 0)
        {
            return;
        }

        // Starts from the configured addresses, compared case-insensitively so the same mailbox in
        // different case is sent once.
        HashSet<string> toList = new HashSet<string>(this.EmailAddresses ?? [], StringComparer.OrdinalIgnoreCase);

        // SpecifiedUsers falls through both branches and keeps exactly the configured list.
        if(this.Behavior == EmailBehavior.AllUsers)
        {
            // add infered approvers
            toList.UnionWith(GetAllApprovalUserEmails(approvalStatus));
        }
        else if(this.Behavior == EmailBehavior.FilteredUsers)
        {
            // only allow specified approvers
            toList.IntersectWith(GetAllApprovalUserEmails(approvalStatus));
        }

        // Overwrites the persisted property, so the list the base class sends to is the computed
        // one for this event.
        this.EmailAddresses = toList.ToArray();
        // The list is empty when, for example, Behavior is FilteredUsers and no configured address
        // belongs to a pending approver, or Behavior is SpecifiedUsers with no configured
        // addresses.
        if(!this.EmailAddresses.Any())
        {
            Logger.Warning($"Could not send approval required notification for {this.GetType().Name} because there are no user email addresses that match based on behavior: {this.Behavior}");
            return;
        }

        const string ApprovalUrlFormat = "{0}/applications/{1}/builds/build?buildId={2}";
        var url = string.Format(ApprovalUrlFormat, BuildMasterConfig.System.BaseUrl, buildExec.Application_Id, buildExec.Build_Id);

        // For example, stage Test, application App, release 1.2 and build 5 give "Approval
        // Required for Test - App Release 1.2, Build 5".
        const string SubjectFormat = "Approval Required for {0} - {1} Release {2}, Build {3}";
        var subject = string.Format(SubjectFormat, nextStage.Name, buildExec.Application_Name, buildExec.Release_Name, buildExec.Build_Number);

        // Unlike the approval-received template, this map has no ApprovalUser key, and the stage
        // name goes under NextStageName.
        this.SendEmailFromTemplate(
            subject,
            new Dictionary<string, string>()
                {
                    {"NextStageName", nextStage.Name},
                    {"BuildDetailsUrl", url},
                    {"ApplicationName", buildExec.Application_Name },
                    {"ReleaseName", buildExec.Release_Name },
                    {"BuildNumber", buildExec.Build_Number}
                }
);
    }


    /// <summary>
    /// Builds the settings summary from Behavior and EmailAddresses; for FilteredUsers with two
    /// addresses, the text is "Notify ", the two highlighted addresses, then " when their approval
    /// is required."
    /// </summary>
    public override RichDescription GetCustomDescription()
    {
        var description = new RichDescription("Notify ");

        switch (this.Behavior)
        {
            case EmailBehavior.AllUsers:
                description.AppendContent("all users ");

                // A null EmailAddresses makes the lifted comparison false, so the parenthesised
                // list is left out.
                if(this.EmailAddresses?.Length > 0)
                {
                    description.AppendContent("(and ", new ListHilite(this.EmailAddresses), ") ");
                }
                break;

            case EmailBehavior.SpecifiedUsers:
                description.AppendContent("only ", new ListHilite(this.EmailAddresses));
                break;

            case EmailBehavior.FilteredUsers:
                description.AppendContent(new ListHilite(this.EmailAddresses));
                break;
        }

        description.AppendContent(" when their approval is required.");

        return description;
    }

    private static HashSet<string> GetAllApprovalUserEmails(DataModels.ApprovalStatus approvals) // the build model's approval status, not the older one of the enclosing namespace
    {
        // Only approvals not yet received count; a user missing from the directory gives null and
        // is filtered out later.
        IEnumerable<IUserDirectoryUser[]> userApprovals = from u in approvals.UserApprovals
                                                          where u.Received == null
                                                          select new IUserDirectoryUser[] { WebSecurity.GetUser(u.Approval.Name) };

        // A group counts while it has fewer received approvals than its Approval.Count; with a
        // count of 2, one received keeps it and two drop it. Every member of a counted group is
        // returned.
        IEnumerable<IEnumerable<IUserDirectoryUser>> groupApprovals = from g in approvals.GroupApprovals
                                                                      where g.Received.Count < g.Approval.Count
                                                                      select WebSecurity.GetGroupMembers(g.Approval.Name);

        // Each user was wrapped in a one-element array so that users and groups share one shape
        // for Concat. Flattening then drops null users and empty emails, and the set removes
        // duplicates that differ only in case.
        return (from u in userApprovals.Concat(groupApprovals).SelectMany(c => c)
                select u?.EmailAddress into e
                where !string.IsNullOrEmpty(e)
                select e).ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This summary is used only in log messages, to identify the build.
    /// </summary>
    private static string GetBuildInfoSummary(PipelineStageTargetExecutions_Extended buildExec)
    {
        return $"(Application={buildExec.Application_Name}, Release={buildExec.Release_Number}, Build={buildExec.Build_Number})";
    }



    public enum EmailBehavior
    {
        AllUsers,
        FilteredUsers,
        SpecifiedUsers
    }
}
