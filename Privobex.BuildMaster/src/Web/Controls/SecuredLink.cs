/*
 * An anchor control that, once initialized, asks whether the current web user may perform its
 * configured tasks, each scoped to the given application and environment. When the answer is no,
 * it either hides itself or turns its link into a dead "#" link.
 */
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    public partial class SecuredLink : A
    {
        /// <summary>
        /// All has the same value as RequireAll, so either name selects the every-task check in
        /// InitializeAsync; any other value falls into the any-task branch.
        /// </summary>
        public enum TaskValidationMode { RequireAll, RequireAny, All = RequireAll }

        public SecuredLink()
        {
        }

        public TaskList Tasks { get; set; }
        public int EnvironmentId { get; set; }
        public int? ApplicationId { get; set; }
        public bool HideIfUnauthorized { get; set; }
        public TaskValidationMode TaskMode { get; set; }

        public string Text
        {
            get
            {
                return this.InnerText;
            }
            set
            {
                this.InnerText = value;
            }
        }

        public string NavigateUrl
        {
            get
            {
                return this.Href;
            }
            set
            {

                this.Href = value;
            }
        }

        protected async override Task InitializeAsync()
        {
            await base.InitializeAsync();

            this.AddImage();

            // With no tasks configured the link is left as it is, and an already hidden link is
            // never checked, so the permission query runs only for a non-empty list on a visible
            // control.
            if (Tasks == null || Tasks.Items.Length == 0)
                return;

            if (!this.Visible)
                return;

            var can = WebUserContext.CanPerformTasks(this.Tasks.Items.Select(t => new ScopedTask(t, applicationId: this.ApplicationId, environmentId: this.EnvironmentId)));
            // Example: with two tasks where the user passes the first and fails the second,
            // RequireAny allows the link and RequireAll does not.
            var allow = (this.TaskMode == TaskValidationMode.RequireAll) ? can.All(b => b) : can.Any(b => b);
            if (!allow)
            {
                // Hiding removes the link outright, while the "#" fallback keeps its text visible
                // but stops it going anywhere.
                if (this.HideIfUnauthorized)
                    this.Visible = false;
                else
                    this.Href = "#";
            }

        }
    }
}
