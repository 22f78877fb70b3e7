/*
 * A server control that renders as a paragraph with the CSS class handle and holds one target icon
 * image, whose tooltip comes from this control's ToolTip.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Controls.Html;
using Privobex.BuildMaster;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    /// <summary>
    /// Displays a drag handle WebControl.
    /// </summary>
    public sealed class DragHandle : System.Web.UI.WebControls.WebControl
    {
        /// <summary>
        /// Gets or sets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
        public string ToolTip { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DragHandle"/> class.
        /// </summary>
        public DragHandle()
            : base(HtmlTextWriterTag.P)
        {
            this.CssClass = "handle";
        }
        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based
        /// implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The ToolTip value is copied when the child controls are built, so a ToolTip set
            // after that point does not reach the image; the alternate text is always [handle].
            this.Controls.Add(new System.Web.UI.WebControls.Image() { ImageUrl = "~/Resources/Images/Icons/target.png", AlternateText = "[handle]", ToolTip = this.ToolTip });
        }
    }
}
