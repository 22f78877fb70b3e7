/*
 * Renders one action group of a deployment plan as a list item. The item holds an admin button
 * strip, a heading with the encoded name and optional shared or overridden markers, an optional
 * deployable line, the description, an optional predicate tree and an ordered list of the group's
 * actions. State comes from one Plans_InApplications row through the constructor. The caller must
 * then set AdminContainer and fill Actions before child controls are created. CreateChildControls
 * adds those parts to the control tree so they take part in the page lifecycle. Render then writes
 * them out itself, in a fixed order around hand-written markup, instead of calling RenderChildren.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class ActionGroup : Control
    {
        /// <summary>
        /// Persisted predicate XML taken from the row; it is only deserialized in
        /// CreateChildControls, and only when it is non-empty.
        /// </summary>
        private string predicateConfiguration;
        /// <summary>
        /// Stays null unless CreateChildControls built a predicate tree; Render checks it to decide
        /// whether to emit the predicates block.
        /// </summary>
        private Control ctlPredicateTree;

        public int ApplicationId { get; set; }
        public int PlanActionGroupId { get; set; }
        public int Sequence { get; set; }
        public bool IsActive { get; set; }
        public bool IsShared { get; set; }
        public bool IsOverridden { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DeployableName { get; set; }
        public bool RenderDeployableName { get; set; }
        public AdminContainer AdminContainer { get; set; }
        public List<Action> Actions { get; private set; }

        public ActionGroup()
        {
            this.Actions = new List<Action>();
        }
        public ActionGroup(Plans_InApplications plan)
            : this()
        {
            this.ApplicationId = plan.Application_Id;
            this.PlanActionGroupId = plan.PlanActionGroup_Id;
            this.Sequence = plan.PlanActionGroup_Sequence;
            // Each indicator is true only for the exact string "Y"; any other value, including "y"
            // or "N", yields false.
            this.IsActive = plan.PlanActionGroup_Active_Indicator.Equals("Y");
            this.IsShared = plan.Shared_Indicator.Equals("Y");
            this.IsOverridden = plan.OverridesReferenced_Indicator.Equals("Y");
            this.Name = plan.ActionGroup_Name;
            this.Description = plan.ActionGroup_Description;
            this.DeployableName = plan.Deployable_Name;
            this.predicateConfiguration = plan.Predicate_Configuration;

            // A fixed ID keyed by the group id, e.g. group 42 becomes "plan-action-group-42", so
            // client script and partial refreshes can locate the item.
            this.ID = "plan-action-group-" + plan.PlanActionGroup_Id;
            this.EnableViewState = false;
        }
        
        protected override void CreateChildControls()
        {
            // AdminContainer is never set by the constructors, so the builder has to assign it
            // before the control tree is created.
            if (this.AdminContainer == null)
                throw new InvalidOperationException(string.Format("Action Group #{0} requires an AdminContainer property be set when constructing the object.", this.PlanActionGroupId));
            if (this.Actions == null)
                throw new InvalidOperationException(string.Format("Action Group #{0} requires an Actions property be set when constructing the object.", this.PlanActionGroupId));

            // Added as children so their lifecycle events run, but Render writes each one
            // explicitly and in its own order.
            this.Controls.Add(this.AdminContainer);
            foreach (var a in this.Actions)
                this.Controls.Add(a);

            if (!string.IsNullOrEmpty(this.predicateConfiguration))
            {
                // The XML is turned back into a PredicateBase and then into a display tree; a
                // value of any other type would fail at the cast.
                this.ctlPredicateTree = WUtil.Plans.BuildPredicateDisplayTree(
                    (PredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(this.predicateConfiguration)
                );
                this.Controls.Add(this.ctlPredicateTree);
            }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Inactive groups get the extra class " ui-state-disabled" on their list item; the
            // heading name is struck through as well.
            writer.Write(
@"
        <!-- BEGIN ACTION GROUP -->
        <li id=""{0}"" class=""ui-state-default{1}"">",
                this.ClientID,
                this.IsActive ? "" : " ui-state-disabled"
            );

            this.AdminContainer.RenderControl(writer);
            writer.WriteLine(@"<div class=""action-group-heading"">");
            writer.WriteLine(@"<p class=""toggle"" title=""Click to expand/collapse this action group..."">&nbsp;</p>");
            // The name text is already HTML-encoded by FormatActionGroupNameEncoded, so it is
            // written without further encoding.
            writer.WriteLine(@"<span>" + this.FormatActionGroupNameEncoded() + "</span>");

            if (this.RenderDeployableName)
                writer.WriteLine(@"<p class=""deployable"">{0}</p>", Util.ConcatNE(@"[execute for the <b>", HtmlEncodeOrNull(this.DeployableName), "</b> deployable]"));

            writer.WriteLine(@"<p class=""action-group-description"">{0}</p>", HttpUtility.HtmlEncode(this.Description));
            writer.WriteLine("</div>");

            if (this.ctlPredicateTree != null)
            {
                writer.Write("<div class=\"action-group-predicates\">");
                this.ctlPredicateTree.RenderControl(writer);
                writer.Write("</div>");
            }

            writer.WriteLine("<div class=\"actions\">");

            // The list id carries the group id, e.g. "plan-action-group-actions-42", and the
            // connectedSortable class is what client script uses to let actions be reordered
            // across groups.
            writer.WriteLine(@"<ol id=""plan-action-group-actions-{0}"" class=""connectedSortable"">", this.PlanActionGroupId);
            foreach (var action in this.Actions)
            {
                action.RenderControl(writer);
            }
            // When Actions is empty, a placeholder item is written so the sortable list is never
            // left without items.
            if (!this.Actions.Any())
                writer.Write(@"<li class=""no-actions"">There are no actions for this action group.</li>");

            writer.WriteLine(
@"
                </ol>
            </div>
        </li>
        <!-- END ACTION GROUP -->");
        }

        /// <summary>
        /// Only Name is encoded; the marker markup that follows is fixed text. Overridden takes
        /// precedence over shared. For example, name "A&amp;B" that is shared and inactive gives
        /// "&lt;strike&gt;A&amp;amp;B (&lt;i&gt;Shared&lt;/i&gt; &lt;img …/&gt;)&lt;/strike&gt;".
        /// </summary>
        private string FormatActionGroupNameEncoded()
        {
            string basic = HttpUtility.HtmlEncode(this.Name);
            if (this.IsOverridden)
            {
                basic = basic + @" (<i>Shared/Overridden</i> <img src=""/Resources/Images/Icons/deployment-plan-link.png"" alt=""Shared and Overridden"" title=""This action group is shared among other deployment plans, but overrides some of the properties of its base plan."" />)";
            }
            else if (this.IsShared)
            {
                basic = basic + @" (<i>Shared</i> <img src=""/Resources/Images/Icons/deployment-plan-link.png"" alt=""Shared"" title=""This action group is shared among other deployment plans."" />)";
            }

            if (IsActive)
                return basic;

            return string.Format("<strike>{0}</strike>", basic);
        }
        /// <summary>
        /// Returns null for a null input and the HTML-encoded text otherwise, so the caller's
        /// concatenation receives null rather than an encoded value.
        /// </summary>
        private static string HtmlEncodeOrNull(string value)
        {
            if (value == null)
                return null;
            else
                return HttpUtility.HtmlEncode(value);
        }
    }
}
