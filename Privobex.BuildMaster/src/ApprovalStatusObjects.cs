using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster
{
    /// <summary>
    /// Describes the status of a required user approval.
    /// </summary>
    public sealed class UserApprovalStatus
    {
        internal UserApprovalStatus(UserApproval approval, UserApprovalReceived received, int stageIndex)
        {
            this.StageIndex = stageIndex;
            this.Approval = approval;
            this.Received = received;
        }

        /// <summary>
        /// Gets the index of the pipeline stage that this approval status corresponds to.
        /// </summary>
        public int StageIndex { get; }
        /// <summary>
        /// Gets a user approval requirement.
        /// </summary>
        public UserApproval Approval { get; }
        /// <summary>
        /// Gets user approval record if the user has given their approval; otherwise, null.
        /// </summary>
        public UserApprovalReceived Received { get; }
    }
    /// <summary>
    /// Describes the status of a required group approval.
    /// </summary>
    public sealed class GroupApprovalStatus
    {
        /// <summary>
        /// received must not be null; the copy below would throw on it.
        /// </summary>
        internal GroupApprovalStatus(GroupApproval approval, IEnumerable<UserApprovalReceived> received, int stageIndex)
        {
            this.StageIndex = stageIndex;
            this.Approval = approval;
            // The sequence is copied once, so later changes to the source do not show up here and
            // it is enumerated only one time.
            this.Received = Array.AsReadOnly(received.ToArray());
        }

        /// <summary>
        /// Gets the index of the pipeline stage that this approval status corresponds to.
        /// </summary>
        public int StageIndex { get; }
        /// <summary>
        /// Gets a group approval requirement.
        /// </summary>
        public GroupApproval Approval { get; }
        /// <summary>
        /// Gets user approval records for the user that belong to the group and have given approval in this stage.
        /// </summary>
        public IReadOnlyList<UserApprovalReceived> Received { get; }
    }
    /// <summary>
    /// Describes the status of a required automatic approval.
    /// </summary>
    public sealed class AutomaticApprovalStatus
    {
        internal AutomaticApprovalStatus(PromotionRequirement approval, BuildApprovalsReceived_Extended received, int stageIndex)
        {
            this.StageIndex = stageIndex;
            this.Approval = approval;
            // A missing record means the requirement was never evaluated and is treated as not
            // met. Otherwise the state comes from the comment text, matched case-insensitively,
            // and any other text, including null, counts as met.
            if (received == null)
                this.State = PromotionRequirementState.NotMet;
            else if (string.Equals(received.Comments_Text, "not met", StringComparison.OrdinalIgnoreCase))
                this.State = PromotionRequirementState.NotMet;
            else if (string.Equals(received.Comments_Text, "not applicable", StringComparison.OrdinalIgnoreCase))
                this.State = PromotionRequirementState.NotApplicable;
            else
                this.State = PromotionRequirementState.Met;

            // The recorded description wins over the requirement's own, so the description shown
            // is the one current when the record was saved. A null from GetDescription falls back
            // to an empty description so Description is never null.
            if (received?.Requirement_Description != null)
                this.Description = new RichDescription(received.Requirement_Description);
            else
                this.Description = approval.GetDescription() ?? new RichDescription();
        }

        /// <summary>
        /// Gets the index of the pipeline stage that this approval status corresponds to.
        /// </summary>
        public int StageIndex { get; }
        /// <summary>
        /// Gets an automatic approval requirement.
        /// </summary>
        public PromotionRequirement Approval { get; }
        /// <summary>
        /// Gets the state of this automatic approval.
        /// </summary>
        public PromotionRequirementState State { get; }
        /// <summary>
        /// Gets a description of the approval.
        /// </summary>
        public RichDescription Description { get; }
    }
    /// <summary>
    /// Describes a recorded user approval.
    /// </summary>
    public sealed class UserApprovalReceived
    {
        /// <summary>
        /// approvalReceived must not be null; every property is read from it at once.
        /// </summary>
        internal UserApprovalReceived(BuildApprovalsReceived_Extended approvalReceived)
        {
            this.ApprovalId = approvalReceived.Approval_Id;
            // The stage index is taken from the record's original requirement ID column.
            this.StageIndex = approvalReceived.Original_Requirement_Id;
            this.UserName = approvalReceived.User_Name;
            this.ApprovalDate = approvalReceived.Received_Date;
            this.ApprovalComment = approvalReceived.Comments_Text;
        }

        /// <summary>
        /// Gets the unique identifier of this approval.
        /// </summary>
        public int ApprovalId { get; }
        /// <summary>
        /// Gets the index of the pipeline stage that this approval was given for.
        /// </summary>
        public int StageIndex { get; }
        /// <summary>
        /// Gets the user that gave the user approval.
        /// </summary>
        public string UserName { get; }
        /// <summary>
        /// Gets the date that the user approval was given.
        /// </summary>
        public DateTime ApprovalDate { get; }
        /// <summary>
        /// Gets the comment that the user made when they approved (or rejected) the build.
        /// </summary>
        public string ApprovalComment { get; }
    }
}
