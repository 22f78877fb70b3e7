/*
 * Renders one deployment-plan action as a list item: a right-floated strip of drag, delete, edit
 * and recipe controls, an optional server image, then the action's type name and description. The
 * row-based constructor copies its fields from a Plans_InApplications row. CreateChildControls
 * builds the admin strip from those fields and from the control's ancestors, so the control must
 * already sit under an ActionGroup. Render writes the markup by hand and renders the stored admin
 * container directly, so CreateChildControls must have run before it.
 */
using System;
using System.Web;
using System.Web.UI;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Entities;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class Action : Control
    {
        /// <summary>
        /// Built in CreateChildControls and rendered explicitly in Render, not through default
        /// child rendering.
        /// </summary>
        private AdminContainer adminContainer;

        public int ApplicationId { get; set; }
        public int PlanActionGroupId { get; set; }
        public int PlanId { get; set; }
        public int Sequence { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public ServerImage ServerImage { get; set; }
        public int EnvironmentId { get; set; }

        public Action()
        {
        }
        public Action(Plans_InApplications plan)
        {
            this.ApplicationId = plan.Application_Id;
            this.PlanActionGroupId = plan.PlanActionGroup_Id;
            this.PlanId = plan.ActionGroup_Id;
            // Action_Sequence is nullable in the row, and reading Value throws
            // InvalidOperationException when it is empty, so every row passed here needs a
            // sequence.
            this.Sequence = plan.Action_Sequence.Value;
            this.Name = plan.ActionType_Name;
            this.Description = plan.Action_Description;
            // Only the exact, case-sensitive string "Y" marks the action active. Any other
            // indicator leaves it inactive, and Render then greys it out and strikes its name
            // through.
            this.IsActive = plan.Active_Indicator.Equals("Y");
            this.EnvironmentId = plan.Environment_Id;
            // View state is turned off only on this constructor path; the parameterless
            // constructor keeps the default.
            this.EnableViewState = false;
        }

        protected override void CreateChildControls()
        {
            if (this.ServerImage != null)
                this.Controls.Add(this.ServerImage);

            // The strip takes its visibility from the parent ActionGroup's own container, so if
            // Parent is not an ActionGroup the cast throws InvalidCastException. Both modal links
            // refresh the PartialRenderDirective three levels up when they close, so that ancestor
            // must have that type too. The links and the recipe picker identify the action by
            // application, group and sequence. For example, application 5, group 12 and sequence 3
            // give an edit URL of
            // ~/Applications/5/Plans/EditAction.aspx?planActionGroupId=12&actionSeq=3.
            this.adminContainer = new AdminContainer
            {
                Visible = ((ActionGroup)(this.Parent)).AdminContainer.Visible,
                Controls =
                {
                    new DragHandle { ToolTip = "Click and drag to re-order this action..." },
                    new ModalHyperLink
                    {
                        NavigateUrl = string.Format
                            (
                                "~/Applications/{0}/Plans/DeleteAction.aspx?planId={1}&planActionGroupId={2}&actionSeq={3}",
                                this.ApplicationId,
                                this.PlanId,
                                this.PlanActionGroupId,
                                this.Sequence
                            ),
                        ImageUrl = "/Resources/Images/Icons/smalldeleteicon.svg",
                        AlternateText = "Delete",
                        ToolTip = "Delete this action...",
                        UpdateOnClose = (PartialRenderDirective)this.Parent.Parent.Parent,
                        ModalHeight = 300
                    },
                    new ModalHyperLink
                    {
                        NavigateUrl = string.Format
                            (
                                "~/Applications/{0}/Plans/EditAction.aspx?planActionGroupId={1}&actionSeq={2}",
                                this.ApplicationId,
                                this.PlanActionGroupId,
                                this.Sequence
                            ),
                        ImageUrl = "/Resources/Images/Icons/smallediticon.svg",
                        AlternateText = "Edit",
                        ToolTip = "Edit this action...",
                        UpdateOnClose = (PartialRenderDirective)this.Parent.Parent.Parent,
                        ModalWidth = 800,
                        ModalHeight = 700
                    },
                    new RecipePickerButton(RecipeScopes.Action)
                    {
                        DisplayType = RecipePickerButton.DisplayTypes.Image,
                        RecipePropertyInfo = new RecipePropertyInfo
                        {
                            ActionGroupId = this.PlanActionGroupId,
                            ActionSequence = this.Sequence,
                            ApplicationId = this.ApplicationId,
                            EnvironmentId = this.EnvironmentId
                        }
                    }
                }
            };

            this.Controls.Add(this.adminContainer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The li id joins the group id and the sequence, so group 12 with sequence 3 gives
            // action-sequence-12-3. Inactive actions get the ui-state-disabled class.
            writer.Write(
                @"
                    <!-- BEGIN ACTION -->
                    <li id=""action-sequence-{0}-{1}"" class=""{2}"">",
                this.PlanActionGroupId,
                this.Sequence,
                this.IsActive ? "" : "ui-state-disabled"
            );

            // adminContainer must already exist here; otherwise RenderControl is called on null.
            writer.Write("<div style=\"float: right;\">");
            this.adminContainer.RenderControl(writer);
            if (this.ServerImage != null)
                this.ServerImage.RenderControl(writer);
            writer.Write("</div>");

            // The name arrives already encoded from FormatActionNameEncoded, and the description
            // is HTML-encoded here, so stored text is written as text rather than as markup.
            writer.Write(@"                        
                        <p class=""action-type-name"">{0}</p>
                        <p class=""action-description"">{1}</p>
                    </li>
                    <!-- END ACTION -->",
                    this.FormatActionNameEncoded(),
                    HttpUtility.HtmlEncode(this.Description)
                );
        }

        /// <summary>
        /// Encodes the name first and only then wraps it in a strike element, so the tag stays
        /// markup while the name stays text.
        /// </summary>
        private string FormatActionNameEncoded()
        {
            if (this.IsActive)
                return HttpUtility.HtmlEncode(this.Name);
            else
                return string.Format("<strike>{0}</strike>", HttpUtility.HtmlEncode(this.Name));
        }
    }
}
