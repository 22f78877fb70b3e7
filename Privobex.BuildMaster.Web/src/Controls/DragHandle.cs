/*
 * Renders a drag handle: a container with the "handle" class holding a move icon whose tooltip
 * comes from ToolTip.
 */
using System.Web.UI.WebControls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Drag-handle image for drag and drop operations
    /// </summary>
    public sealed class DragHandle : P
    {
        public DragHandle()
        {
            this.Class = "handle";
        }

        /// <summary>Tooltip to display</summary>
        public string ToolTip { get; set; }

        protected override void CreateChildControls()
        {
            // The icon's tooltip is copied from ToolTip only when the child controls are built, so
            // ToolTip must be set before that happens.
            this.Controls.Add(
                new Image()
                {
                    ImageUrl = "~/Resources/Images/Icons/move.svg",
                    AlternateText = "[handle]",
                    ToolTip = this.ToolTip
                }
            );
        }
    }
}
