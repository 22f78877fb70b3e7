/*
 * Status records for a pipeline stage's approvals, each tagged with its stage index: a user
 * approval with its optional received record, a group approval with all of its received records,
 * an automatic promotion requirement whose state and description are taken from a received row,
 * and the details of a received approval itself.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.Documentation;
using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.DataModels;

public sealed class UserApprovalStatus
{
    internal UserApprovalStatus( UserApproval approval, UserApprovalReceived received, int stageIndex )
    {
        this.StageIndex = stageIndex;
        this.Approval = approval;
        this.Received = received;
    }

    public int StageIndex { get; }
    public UserApproval Approval { get; }
    public UserApprovalReceived Received { get; }
}

public sealed class GroupApprovalStatus
{
    internal GroupApprovalStatus( GroupApproval approval, IEnumerable<UserApprovalReceived> received, int stageIndex )
    {
        this.StageIndex = stageIndex;
        this.Approval = approval;
        // The sequence is copied into an array once, so reading Received later does not enumerate
        // the source again.
        this.Received = System.Array.AsReadOnly( received.ToArray() );
    }

    public int StageIndex { get; }
    public GroupApproval Approval { get; }
    public IReadOnlyList<UserApprovalReceived> Received { get; }
}

public sealed class AutomaticApprovalStatus
{
    internal AutomaticApprovalStatus( PromotionRequirement approval, BuildApprovalsReceived_Extended received, int stageIndex )
    {
        this.StageIndex = stageIndex;
        this.Approval = approval;

        // No received row means NotMet; otherwise the comment text decides, ignoring case, and any
        // other text, null included, means Met, so "Not Applicable" gives NotApplicable while "ok"
        // gives Met.
        if( received == null )
            this.State = PromotionRequirementState.NotMet;
        else if( string.Equals( received.Comments_Text, "not met", System.StringComparison.OrdinalIgnoreCase ) )
            this.State = PromotionRequirementState.NotMet;
        else if( string.Equals( received.Comments_Text, "not applicable", System.StringComparison.OrdinalIgnoreCase ) )
            this.State = PromotionRequirementState.NotApplicable;
        else
            this.State = PromotionRequirementState.Met;

        // The description stored with the received row wins, then the requirement's own
        // description, then an empty one.
        if( received?.Requirement_Description != null )
            this.Description = new RichDescription( received.Requirement_Description );
        else
            this.Description = approval.GetDescription() ?? new RichDescription();
    }

    public int StageIndex { get; }
    public PromotionRequirement Approval { get; }
    public PromotionRequirementState State { get; }
    public RichDescription Description { get; }
}

public sealed class UserApprovalReceived
{
    internal UserApprovalReceived( BuildApprovalsReceived_Extended approvalReceived )
    {
        this.ApprovalId = approvalReceived.Approval_Id;
        this.StageIndex = approvalReceived.Original_Requirement_Id;
        this.UserName = approvalReceived.User_Name;
        this.ApprovalDate = approvalReceived.Received_Date;
        this.ApprovalComment = approvalReceived.Comments_Text;
    }

    public int ApprovalId { get; }
    public int StageIndex { get; }
    public string UserName { get; }
    public System.DateTime ApprovalDate { get; }
    public string ApprovalComment { get; }
}
