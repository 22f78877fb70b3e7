using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster
{
    /// <summary>
    /// Status of all approvals required in a given stage.
    /// </summary>
    public sealed class ApprovalStatus
    {
        /// <summary>
        /// The lists are stored as given, not copied, so callers should not change them afterwards.
        /// </summary>
        internal ApprovalStatus(
            PipelineStage pipelineStage,
            IReadOnlyList<UserApprovalStatus> userApprovals,
            IReadOnlyList<GroupApprovalStatus> groupApprovals,
            IReadOnlyList<AutomaticApprovalStatus> automaticApprovals)
        {
            this.PipelineStage = pipelineStage;
            this.UserApprovals = userApprovals;
            this.GroupApprovals = groupApprovals;
            this.AutomaticApprovals = automaticApprovals;
        }

        /// <summary>
        /// Builds a status with no requirements, so AreAllApprovalsReceived is true for it.
        /// </summary>
        internal ApprovalStatus(PipelineStage pipelineStage)
        {
            this.PipelineStage = pipelineStage;
            this.UserApprovals = new UserApprovalStatus[0];
            this.GroupApprovals = new GroupApprovalStatus[0];
            this.AutomaticApprovals = new AutomaticApprovalStatus[0];
        }

        /// <summary>
        /// Gets the pipeline stage for which the approval status applies.
        /// </summary>
        public PipelineStage PipelineStage { get; }
        /// <summary>
        /// Indicates whether all required approvals have been received.
        /// </summary>
        public bool AreAllApprovalsReceived
        {
            // A stage with no approvals of any kind counts as fully approved, since All is true on
            // an empty list. A group is satisfied once its received count reaches the required
            // count, so with a group Count of 2, two received approvals suffice and extras are
            // allowed. NotApplicable automatic approvals count as met.
            get { return this.UserApprovals.All(a => a.Received != null) && this.GroupApprovals.All(a => a.Received.Count >= a.Approval.Count) && this.AutomaticApprovals.All(a => a.State != PromotionRequirementState.NotMet); }
        }
        /// <summary>
        /// Gets the status of user approvals required to the pipeline stage.
        /// </summary>
        public IReadOnlyList<UserApprovalStatus> UserApprovals { get; }
        /// <summary>
        /// Gets the status of group approvals required to the pipeline stage.
        /// </summary>
        public IReadOnlyList<GroupApprovalStatus> GroupApprovals { get; }
        /// <summary>
        /// Gets the status of automatic approvals required to the pipeline stage.
        /// </summary>
        public IReadOnlyList<AutomaticApprovalStatus> AutomaticApprovals { get; }
    }
}
