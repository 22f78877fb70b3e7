/*
 * A Div whose constructors each set the CSS class action-button-container, taking no content, one
 * content object, or several content objects that are passed to the Div base.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class ActionButtonContainer : Div
    {
        public ActionButtonContainer()
        {
            this.Class = "action-button-container";
        }

        public ActionButtonContainer(object content) : base(content)
        {
            this.Class = "action-button-container";
        }

        public ActionButtonContainer(params object[] content) : base(content)
        {
            this.Class = "action-button-container";
        }
    }
}
