/*
 * Renders a navigation anchor whose visibility depends on secured tasks scoped to an application
 * and an optional environment. SetVisibility expands Tasks through GetScopedTasks and checks them
 * against a permitted set that the caller builds, so both must use the same applicationId.
 * Initialize adds the selected class and the modal click handler, and the anchor body is a label
 * span with an optional icon div.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout
{
    internal sealed class ApplicationNavigationLink : A
    {
        public SecuredTask[] Tasks { get; set; }
        public SecuredLink.TaskValidationMode TaskMode { get; set; }
        public int? EnvironmentId { get; set; }
        public bool Selected { get; set; }
        public bool HasIcon { get; set; }
        public string Color { get; set; }
        public bool IsModal { get; set; }

        /// <summary>
        /// Each task becomes a ScopedTask for applicationId and EnvironmentId, with the other scope
        /// argument left null; the cast throws InvalidCastException for any task that is not a
        /// BuildMasterSecuredTask.
        /// </summary>
        public IEnumerable<ScopedTask> GetScopedTasks(int applicationId)
        {
            if (this.Tasks == null || this.Tasks.Length == 0)
                return Enumerable.Empty<ScopedTask>();

            return this.Tasks.Select(t => new ScopedTask((BuildMasterSecuredTask)t, applicationId, null, this.EnvironmentId));
        }

        public void SetVisibility(HashSet<ScopedTask> canPerform, int applicationId)
        {
            // Links that are already hidden, or that have no tasks, keep their current Visible
            // state.
            if (!this.Visible || this.Tasks == null || this.Tasks.Length == 0)
                return;

            // All mode needs every scoped task to be in canPerform, while any other mode needs
            // only one; for example, with tasks {X, Y} and canPerform {X}, All hides the link and
            // the other modes show it.
            if (this.TaskMode == SecuredLink.TaskValidationMode.All)
            {
                this.Visible = canPerform.IsSupersetOf(this.GetScopedTasks(applicationId));
            }
            else
            {
                this.Visible = this.GetScopedTasks(applicationId).Any(t => canPerform.Contains(t));
            }
        }

        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            // When the text is empty, nothing is written, not even the wrapper div or the icon.
            if (string.IsNullOrEmpty(this.InnerText))
                return;

            writer.Write("<div>");

            if (this.HasIcon)
                writer.Write("<div class=\"ApplicationNavigationItemIcon\"></div>");

            writer.Write("<span class=\"ApplicationNavigationItemLabel\">");
            writer.WriteEncodedText(this.InnerText);
            writer.Write("</span></div>");
        }
        /// <summary>
        /// Child controls are not rendered; the WriteInnerHtml markup takes their place, written
        /// through a slim writer that uses the outer writer's indent.
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
            {
                this.WriteInnerHtml(slim);
            }
        }
        protected override void Initialize()
        {
            base.Initialize();

            if (this.Selected)
                this.Classes.Add("selected");

            if (this.IsModal)
                this.Attributes["onclick"] = "$.inedojq_frameddialog($(this).attr('href'));return false;";
        }
    }
}
