/*
 * A control that shows the manual approval requirements of a pipeline stage's gate for one build.
 * Each requirement appears with its approval state, a comment box and the approvals it has
 * received. A hidden input receives the index of the selected requirement through
 * ISimplePostControl.SetValue. ProcessEventAsync handles the "delete" and "add" events, checks
 * permissions again on the server, and then runs the promotion dispatcher. Client behaviour comes
 * from a jQuery plugin invoked on the container div, which is why the control requires a client
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    public sealed class ManualApprovalChecklist : SimpleVirtualCompositeControl, IMandatoryClientIdPolicyContainer, ISimpleEventProcesser, ISimplePostControl
    {
        private readonly Div divContainer;
        private readonly Ul ulItems;
        /// <summary>
        /// The input's name attribute is the post key, and its value attribute holds the posted
        /// requirement index read by the "add" event.
        /// </summary>
        private readonly Element hdnSelectedIndex;
        private readonly DataModels.BuildModel model;
        private readonly PipelineStage stage;
        /// <summary>
        /// This is computed once in the constructor and used both to show delete buttons and to
        /// authorise delete events.
        /// </summary>
        private readonly bool canManage;

        public override IEnumerable<ClientResource> GetClientResources()
        {
            yield return WebResources.AHWeb;
            yield return WebAppExtensions.GetSideBySideStyleSheetResource(this);
            yield return WebAppExtensions.GetSideBySideJavaScriptResource(this);
        }

        public ManualApprovalChecklist(DataModels.BuildModel model, PipelineStage stage)
        {
            this.model = model;
            this.stage = stage;

            // Permission to manage builds is checked against the build's application.
            var manageTask = new ScopedTask(BuildMasterSecuredTask.ManageBuilds, this.model.Build.Application_Id, null, null);
            this.canManage = UserContext.Current.CanPerformTask(ref manageTask);

            this.hdnSelectedIndex = new Element("input");
            this.hdnSelectedIndex.Attributes["type"] = "hidden";

            // The list is hidden when the gate has no manual approvals; the paragraph added below
            // is shown in its place.
            this.ulItems = new Ul()
            {
                Visible = stage.Gate.HasManualApprovals
            };

            // Adds one list item per requirement, in the order returned by
            // GetManualApprovalStatus; that position is the index the "add" event uses.
            this.CreateItems();

            this.divContainer = new Div(this.ulItems,
                new P("No manual approvals are configured for this stage.") { Visible = !stage.Gate.HasManualApprovals },
                this.hdnSelectedIndex) { Class = "manual-approval-checklist" };

            this.Controls.Add(
                this.divContainer,
                new JQueryInvocation(this.divContainer, "ManualApprovalChecklist")
            );
        }

        private void CreateItems()
        {
            foreach (var item in this.model.GetManualApprovalStatus(this.stage))
            {
                var icon = new Span { Class = "icon" };
                // A met requirement shows "approved" even if the user could also approve it; an
                // unmet requirement the user cannot approve gets no extra class.
                if (item.IsMet)
                    icon.Classes.Add("approved");
                else if (item.CanApprove(UserContext.Current.UserInfo))
                    icon.Classes.Add("can-approve");

                var txtComment = new SimpleInput
                {
                    DefaultText = "approval comments (optional)"
                };

                // Select is deferred, so these approval divs are built when the sequence is
                // enumerated.
                var approvals = item.ApprovalsReceived.Select(received =>
                {
                    var divDelete = new Div { Class = "delete" };
                    divDelete.Attributes.Add("data-id", received.Approval_Id.ToString());
                    // The delete control is shown to the user who gave the approval or to users
                    // with manage rights; the delete handler applies the same rule again.
                    divDelete.Visible = received.User_Name == UserContext.Current.UserInfo.Name || this.canManage;

                    return new Div(
                        divDelete,
                        new Div("approved by ", new Span(received.User_Name) { Class = "username" }, " on ", new Span(WUtil.FormatUtcDateTime(received.Received_Date, DateTimeFormat.Full)) { Class = "approvaltime" }) { Class = "description" },
                        new Div(received.Comments_Text) { Class = "comments" }
                    ) { Class = "approval" };
                });

                this.ulItems.Controls.Add(
                    new Li(
                        icon,
                        item.RequirementDescription,
                        txtComment,
                        approvals
                    )
                );
            }
        }

        Task ISimpleEventProcesser.ProcessEventAsync(string eventName, string eventArgument)
        {
            // The event argument is matched against Approval_Id among the model's received
            // approvals. An unknown id, or a user who neither gave the approval nor can manage
            // builds, results in no deletion.
            if (eventName == "delete")
            {
                var approval = this.model.BuildApprovalsReceived.FirstOrDefault(a => a.Approval_Id == AH.ParseInt(eventArgument));
                if (approval != null && (approval.User_Name == UserContext.Current.UserInfo.Name || this.canManage))
                    DB.Promotions_DeleteApproval(approval.Approval_Id);
            }
            else if (eventName == "add")
            {
                // int.Parse throws if the posted value is missing or not numeric.
                var selectedIndex = int.Parse(this.hdnSelectedIndex.Attributes["value"]);
                var statuses = this.model.GetManualApprovalStatus(stage);
                // The index must be below the number of requirements, and the current user must be
                // able to approve that requirement; otherwise nothing is recorded.
                if (statuses.Count > selectedIndex && statuses[selectedIndex].CanApprove(UserContext.Current.UserInfo))
                {
                    // Stores the approval against the build, stage name and requirement index,
                    // with the requirement's description and with eventArgument as the comment
                    // text.
                    DB.Promotions_AddApproval(
                        this.model.Build.Build_Id,
                        this.stage.Name,
                        selectedIndex,
                        "MW",
                        UserContext.Current.UserInfo.Name,
                        this.model.GetManualApprovalStatus(stage)[int.Parse(this.hdnSelectedIndex.Attributes["value"])].RequirementDescription,
                        eventArgument);
                }
            }
            else
            {
                // Any other event name throws, with the name as the message.
                throw new System.InvalidOperationException(eventName);
            }

            // The dispatcher runs after every handled event, even when no approval was added or
            // deleted.
            ServiceUtil.RunExecuter("Scheduled Promotion Dispatcher");
            return PrivobexLib.NullTask;
        }

        /// <summary>
        /// The ID is delegated to the container div, so the jQuery invocation and the required-id
        /// policy both target that div.
        /// </summary>
        string IMandatoryClientIdPolicyContainer.ID { get => this.divContainer.ID; set => this.divContainer.ID = value; }
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        bool ISimplePostControl.IsParticipatingInPost => true;
        string ISimplePostControl.Key { get => this.hdnSelectedIndex.Attributes["name"]; set => this.hdnSelectedIndex.Attributes["name"] = value; }
        void ISimplePostControl.SetValue(string value) => this.hdnSelectedIndex.Attributes["value"] = value;
        /// <summary>
        /// Does nothing, because SetValue has already stored the posted value in the hidden input.
        /// </summary>
        void ISimplePostControl.ProcessValidPost()
        {
        }
    }
}
