/*
 * Extends the modal hyperlink with a permission check. After base initialization it asks the user
 * context whether each listed task is allowed in the given application and environment. It
 * combines the answers by all or any, and disables or hides the link when the answer is no. Extra
 * properties map link-style names such as NavigateUrl, ToolTip and Enabled onto the element's
 * href, title and disabled attributes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class SecuredModalHyperLink : Privobex.Web.Controls.ModalHyperLink
    {
        public enum TaskValidationMode
        {
            RequireAll,
            RequireAny
        }

        /// <summary>
        /// Null or empty means no permission check at all, so the link keeps whatever state it was
        /// configured with.
        /// </summary>
        public BuildMasterSecuredTask[] Tasks { get; set; }

        /// <summary>
        /// Defaults to RequireAll, the enum's first value.
        /// </summary>
        public TaskValidationMode TaskMode { get; set; }

        public int? EnvironmentId { get; set; }
        public int? ApplicationId { get; set; }
        public int? ApplicationGroupId { get; set; }

        public bool HideIfUnauthorized { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            if (this.Tasks == null || this.Tasks.Length == 0)
                return;

            // Hidden links skip the permission lookup entirely.
            if (!this.Visible)
                return;

            var taskValidationResults = WebUserContext.CanPerformTasks(
                this.Tasks.Select(t => new ScopedTask(t, applicationId: this.ApplicationId, environmentId: this.EnvironmentId))
            );

            bool requestAllowed = (this.TaskMode == TaskValidationMode.RequireAll)
                ? taskValidationResults.All(b => b)
                : taskValidationResults.Any(b => b);

            if(!requestAllowed)
            {
                this.Enabled = false;
                // Without HideIfUnauthorized, the link stays on the page but is marked disabled.
                if (this.HideIfUnauthorized)
                    this.Visible = false;
            }
        }

        /// <summary>The link's URL (the older name of Href).</summary>
        public string NavigateUrl
        {
            get => this.Href;
            set => this.Href = value;
        }

        private string imageUrl;
        /// <summary>An image (an application-relative path) shown as the link's content.</summary>
        public string ImageUrl
        {
            get => this.imageUrl;
            set
            {
                this.imageUrl = value;
                // Each assignment adds a new Img child, and earlier images are not removed.
                this.Add(new Privobex.Web.Controls.SimpleHtml.Img(System.Web.VirtualPathUtility.ToAbsolute(value)));
            }
        }

        public string ToolTip
        {
            get
            {
                return this.Attributes["title"];
            }
            set
            {
                this.Attributes["title"] = value;
            }
        }

        public bool Enabled
        {
            get
            {
                // Any value other than exactly "disabled", including a missing attribute, counts
                // as enabled.
                return this.Attributes["disabled"] != "disabled";
            }
            set
            {
                if (!value)
                {
                    this.Attributes["disabled"] = "disabled";
                }
                else
                {
                    this.Attributes.Remove("disabled");
                }
            }
        }
    }
}
