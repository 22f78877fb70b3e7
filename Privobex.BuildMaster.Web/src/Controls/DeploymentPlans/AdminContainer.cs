/*
 * A div preset with the admin-container and action-button-container classes, used to hold each
 * action group's admin buttons.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class AdminContainer : Div
    {
        public AdminContainer()
        {
            this.Class = "admin-container action-button-container";
        }
    }
}
