/*
 * An action link with no text, styled as a small delete icon by the "icon" and "delete" classes;
 * the second constructor also sets a confirmation message.
 */
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class SmallDeleteActionButton : ActionHyperLink
    {
        public SmallDeleteActionButton(ActionHandlerDirective actionHandler)
            : base(actionHandler, "")
        {
            this.Classes.Add("icon");
            this.Classes.Add("delete");
        }
        public SmallDeleteActionButton(ActionHandlerDirective actionHandler, string confirmationMessage)
            : base(actionHandler, "")
        {
            this.ConfirmationMessage = confirmationMessage;
            this.Classes.Add("icon");
            this.Classes.Add("delete");
        }
    }
}
