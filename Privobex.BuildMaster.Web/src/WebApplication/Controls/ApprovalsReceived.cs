/*
 * Renders an approvals checklist for one build's pipeline stage as a client-side
 * KnockoutContainer, and answers that container's three callbacks. Initialize hands the client the
 * identifying values, one URL per callback and an initial GetApprovalData payload, so the first
 * paint needs no round trip. Approve and Unapprove recompute the approval status, check that the
 * current user matches the requirement or the received approval, make the change, and then return
 * a fresh GetApprovalData payload in the same shape. ManualRequirement and ManualApproval give
 * user and group requirements one form, with lowercase property names, and decide per user whether
 * approve and unapprove are offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Provides summary information about receiving approvals for a given promotion.
    /// </summary>
    internal sealed class ApprovalsReceived : Div
    {
        /// <summary>
        /// These five values identify the build and the stage. They are copied into the client
        /// arguments, and every callback takes them back as parameters.
        /// </summary>
        public int ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }
        public string BuildNumber { get; set; }
        public int PipelineId { get; set; }
        public string PipelineStageName { get; set; }

        protected override void Initialize()
        {
            // Appending the stage name through WUtil.GetHtmlId gives checklists for different
            // stages distinct IDs. Each Func's type arguments repeat its target method's
            // parameters followed by object, so a change to a callback's signature needs the
            // matching change here.
            var kc = new KnockoutContainer(this.GetType())
            {
                ID = "ctlApprovalsChecklist" + WUtil.GetHtmlId(this.PipelineStageName),
                EntryPoint = "BmApprovalsReceived",
                GetInputArguments = c => new
                {
                    applicationId = this.ApplicationId,
                    releaseNumber = this.ReleaseNumber,
                    buildNumber = this.BuildNumber,
                    pipelineId = this.PipelineId,
                    pipelineStageName = this.PipelineStageName,
                    getApprovalDataUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, string, int, string, object>(GetApprovalData)),
                    approveUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, string, int, string, int, string, object>(Approve)),
                    unapproveUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, string, int, string, int, object>(Unapprove)),
                    containerId = c.ClientID,
                    data = GetApprovalData(this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.PipelineId, this.PipelineStageName)
                },
                AdditionalDependencies = { WebResources.dp_util_js }
            };
            this.Controls.Add(kc);
        }

        /// <summary>
        /// Builds the payload for the first render and for every callback response. If no pipeline
        /// is found for pipelineId, it returns empty requirement lists with allApprovalsReceived
        /// set to true.
        /// </summary>
        [AjaxMethod]
        private static object GetApprovalData(int applicationId, string releaseNumber, string buildNumber, int pipelineId, string pipelineStageName)
        {
            WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.PipelineManager_View, null, applicationId);

            var pipeline = DB.Pipelines_GetPipeline(pipelineId);
            if (pipeline == null)
            {
                return new
                {
                    manualRequirements = new object[0],
                    automaticRequirements = new object[0],
                    allApprovalsReceived = true,
                    alreadyPromoted = new object[0]
                };
            }

            var pipelineStage = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromTable(pipeline).Stages.TryGetStage(pipelineStageName);

            var status = Privobex.BuildMaster.API.Approvals.GetStatus(applicationId, releaseNumber, buildNumber, pipelineStage);

            // User requirements come before group requirements, and both use StageIndex as their
            // id. alreadyPromoted is true when any promotion of this build names this stage.
            return new
            {
                manualRequirements = status.UserApprovals.Select(a => new ManualRequirement(a)).Concat(status.GroupApprovals.Select(g => new ManualRequirement(g))),
                automaticRequirements = status.AutomaticApprovals.Select(a => new { id = a.StageIndex, description = a.Description.ToHtml(), state = a.State.ToString() }),
                allApprovalsReceived = status.AreAllApprovalsReceived,
                alreadyPromoted = DB.Builds_GetPromotions(applicationId, releaseNumber, buildNumber).Any(p => p.PipelineStage_Name == pipelineStageName)
            };
        }

        /// <summary>
        /// requirementId is a StageIndex. It is matched against user requirements first and group
        /// requirements second. Example: if 3 matches only a group requirement, a member of that
        /// group adds a group approval under their own name; an id that matches neither throws.
        /// </summary>
        [AjaxMethod]
        private static object Approve(int applicationId, string releaseNumber, string buildNumber, int pipelineId, string pipelineStageName, int requirementId, string comment)
        {
            WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.PipelineManager_View, null, applicationId);

            // Status is recomputed here, so the matching below is done against the current
            // requirements and not the ones the client last displayed.
            var pipeline = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromId(pipelineId);
            var pipelineStage = pipeline.Stages.TryGetStage(pipelineStageName);

            var status = Privobex.BuildMaster.API.Approvals.GetStatus(applicationId, releaseNumber, buildNumber, pipelineStage);

            var userApproval = status.UserApprovals.FirstOrDefault(a => a.StageIndex == requirementId);
            if (userApproval != null)
            {
                // A user requirement names one user, and only that user may approve it; names are
                // compared ignoring case.
                if (!string.Equals(((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name, userApproval.Approval.Name, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Current user cannot approve requirement ID " + requirementId);
                Privobex.BuildMaster.API.Approvals.AddUserApproval(applicationId, releaseNumber, buildNumber, pipelineStage, userApproval.Approval, comment);
            }
            else
            {
                var groupApproval = status.GroupApprovals.FirstOrDefault(g => g.StageIndex == requirementId);
                if (groupApproval != null)
                {
                    // Any member of the named group may approve. The approval is stored with that
                    // member's name.
                    if (!TaskChecker.IsMemberOfGroup(WebUserContext.UserInfo, groupApproval.Approval.Name))
                        throw new InvalidOperationException("Current user cannot approve requirement ID " + requirementId);
                    Privobex.BuildMaster.API.Approvals.AddGroupApproval(applicationId, releaseNumber, buildNumber, pipelineStage, groupApproval.Approval, ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name, comment);
                }
                else
                {
                    throw new InvalidOperationException("Could not find approval requiremnet ID " + requirementId);
                }
            }

            // Returns the refreshed payload, so the client rebuilds its state from the same shape
            // it got on first render.
            return GetApprovalData(applicationId, releaseNumber, buildNumber, pipelineId, pipelineStageName);
        }

        /// <summary>
        /// approvalId is a received approval's ApprovalId, not a requirement's StageIndex.
        /// </summary>
        [AjaxMethod]
        private static object Unapprove(int applicationId, string releaseNumber, string buildNumber, int pipelineId, string pipelineStageName, int approvalId)
        {
            WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.PipelineManager_View, null, applicationId);

            var pipeline = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromId(pipelineId);
            var pipelineStage = pipeline.Stages.TryGetStage(pipelineStageName);

            var status = Privobex.BuildMaster.API.Approvals.GetStatus(applicationId, releaseNumber, buildNumber, pipelineStage);

            // A user requirement holds at most one Received, which is null while pending, so nulls
            // are dropped; a group requirement holds a collection. Both kinds are flattened into
            // one search.
            var received = status.UserApprovals
                .Where(a => a.Received != null)
                .Select(a => a.Received)
                .Concat(status.GroupApprovals.SelectMany(g => g.Received))
                .FirstOrDefault(r => r.ApprovalId == approvalId);

            // A missing approval and another user's approval raise the same error, so users can
            // withdraw only their own approvals.
            if (received == null || !string.Equals(received.UserName, ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Could not find approval ID " + approvalId);

            // The delete uses approvalId alone, which is why it comes only after the ownership
            // check above.
            DB.Promotions_DeleteApproval(approvalId);
            return GetApprovalData(applicationId, releaseNumber, buildNumber, pipelineId, pipelineStageName);
        }

        /// <summary>
        /// id is the StageIndex that Approve expects as requirementId. Every property is fixed when
        /// the object is built, including canApprove for the current user.
        /// </summary>
        private sealed class ManualRequirement
        {
            public ManualRequirement(UserApprovalStatus a)
            {
                this.id = a.StageIndex;
                this.description = a.Approval.Description;
                this.canApprove = string.Equals(((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name, a.Approval.Name, StringComparison.OrdinalIgnoreCase);
                // A user requirement always needs exactly one approval.
                this.requiredCount = 1;

                this.approvals = a.Received != null ? new[] { new ManualApproval(a.Received) } : Enumerable.Empty<ManualApproval>();
            }
            public ManualRequirement(GroupApprovalStatus g)
            {
                // Example: with Count 2 and two received approvals, completed is true and
                // canApprove is false even for a group member. With one received of two, members
                // can still approve.
                var completed = g.Received.Count >= g.Approval.Count;

                this.id = g.StageIndex;
                this.description = g.Approval.Description;
                this.canApprove = !completed && TaskChecker.IsMemberOfGroup(WebUserContext.UserInfo, g.Approval.Name);
                this.requiredCount = g.Approval.Count;
                this.approvals = g.Received.Select(a => new ManualApproval(a));
            }

            public int id { get; }
            public string description { get; }
            public bool canApprove { get; }
            public IEnumerable<ManualApproval> approvals { get; }
            public int requiredCount { get; }
        }

        /// <summary>
        /// Every property is computed when it is read. canUnapprove applies the same name check as
        /// Unapprove, against the user of the current request.
        /// </summary>
        private sealed class ManualApproval
        {
            private readonly UserApprovalReceived approval;
            public ManualApproval(UserApprovalReceived approval)
            {
                this.approval = approval;
            }

            public int id => this.approval.ApprovalId;
            public string user => this.approval.UserName;
            public string time => WUtil.FormatUtcDateTime(this.approval.ApprovalDate, DateTimeFormat.Date);
            public string comment => this.approval.ApprovalComment;
            public bool canUnapprove => string.Equals(this.approval.UserName, ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
