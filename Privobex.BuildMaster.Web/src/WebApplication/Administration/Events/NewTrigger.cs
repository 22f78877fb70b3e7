/*
 * Builds a modal list of notifier component types that also implement ITrigger. Each entry shows
 * the component's name and description, and links to the notifier editor page with the component
 * type and a true flag. NavigateParent is set to false on the picker. The only other control is a
 * close-modal link, so picking an item is the only way forward from here.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Notifiers;
using Privobex.BuildMaster.Extensibility.Notifiers.Triggers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.HtmlControls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility.DataStores;
using Privobex.BuildMaster.Web;
using Privobex.Web;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.BuildMaster.ListPickers;
using Privobex.BuildMaster.Web.Extensibility;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Events
{
    /// <summary>
    /// Pop-up that lists notifier components which are also triggers; picking one opens the
    /// notifier editor for that type.
    /// </summary>
    [PageTitle("Select Trigger Type")]
    [Tag("triggers")]
    [Tag("events")]
    internal sealed class NewTrigger : LegacyPopUpPageBase
    {
        /// <summary>
        /// Access needs the same notifiers-and-triggers management task as the Triggers list page,
        /// so anyone who can open that list can also open this picker.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.NotifiersAndTriggers_Manage }; }
        }

        protected override void CreateChildControls()
        {
            // The base page builds its controls before the placeholder and button container are
            // added to MainContent.
            base.CreateChildControls();

            // The picker sits in a placeholder with the fixed ID "phMainContent", and a button
            // container holding a single close-modal link comes after it.
            MainContent.Add(
                new PlaceHolder
                {
                    ID = "phMainContent",
                    Controls =
                    {
                       new ItemPickList<ExtensionComponent>
                       {
                           // Only components derived from NotifierBase whose type implements
                           // ITrigger are offered, so plain notifiers never appear here.
                           ItemCollectionSource = ExtensionsManager.GetComponentsByBaseClass<NotifierBase>().Where(e => typeof(ITrigger).IsAssignableFrom(e.ComponentType)),
                           GetItemTitle = e => e.Name,
                           GetItemDescription = e => e.Description,
                           GetItemNavigateUrl = e => EditNotifierPage.BuildUrl(e.ComponentType, true),
                           NavigateParent = false
                       }
                    }
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
