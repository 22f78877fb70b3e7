/*
 * Shows a modal list of notifier extension components and sends the chosen one to the notifier
 * editor. Components come from ExtensionsManager as those based on NotifierBase, minus any whose
 * component type also implements ITrigger. Each list entry links to EditNotifierPage for that
 * component type, and a close button sits below the list.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Notifiers;
using Privobex.BuildMaster.Extensibility.Notifiers.Triggers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.WebApplication.Users.Notifiers
{
    /// <summary>
    /// Pop-up listing notifier types; picking one opens the editor for that type.
    /// </summary>
    [Tag("notifiers")]
    internal sealed class SelectNewNotifierType : LegacyPopUpPageBase
    {
        /// <summary>
        /// Sets the pop-up title at construction, before any child controls are built.
        /// </summary>
        public SelectNewNotifierType()
        {
            this.Title = "Create New Notifier";
        }

        /// <summary>
        /// Only users allowed to create notifiers may open this pop-up.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTasks.Notifications_CreateNotifiers };

        protected override void CreateChildControls()
        {
            // Components are read each time the controls are built. A NotifierBase component that
            // also implements ITrigger is left out, so only plain notifiers can be picked here.
            this.MainContent.Add(
                new ItemPickList<ExtensionComponent>()
                {
                    ItemCollectionSource = ExtensionsManager.GetComponentsByBaseClass<NotifierBase>().Where(c => !typeof(ITrigger).IsAssignableFrom(c.ComponentType)),
                    GetItemTitle = c => c.Name,
                    GetItemDescription = c => c.Description,
                    GetItemNavigateUrl = c => EditNotifierPage.BuildUrl(c.ComponentType, false),
                    NavigateParent = false
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
