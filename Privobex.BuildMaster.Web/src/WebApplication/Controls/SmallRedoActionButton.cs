/*
 * An action link with no text, styled by the "SmallRedoButton" class; the one-argument constructor
 * passes an empty confirmation message.
 */
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class SmallRedoActionButton : ActionHyperLink
    {
        public SmallRedoActionButton(ActionHandlerDirective actionHandler)
            : this(actionHandler, string.Empty)
        {

        }
        public SmallRedoActionButton(ActionHandlerDirective actionHandler, string confirmationMessage)
            : base(actionHandler, string.Empty)
        {
            this.ConfirmationMessage = confirmationMessage;
            this.Classes.Add("SmallRedoButton");
        }
    }
}
