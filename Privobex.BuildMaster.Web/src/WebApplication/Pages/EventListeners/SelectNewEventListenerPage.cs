/*
 * Lists the event listener types that can be created, sorted by name, each linking to the create
 * page for its type. Obsolete types are hidden. Users without the servers-and-environments manage
 * task see only types whose properties attribute explicitly sets RequiresManageAllPrivileges to
 * false.
 */
using System;
using System.Linq;
using System.Security;
using System.Web.UI.WebControls;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.EventListeners
{
    [ModalPage(Width = 750, Height = 600)]
    [PageTitle("Create New Event Listener")]
    [CanonicalUrl("/event/listeners/new")]
    internal sealed class SelectNewEventListenerPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<SelectNewEventListenerPage>();
        }

        protected override void CreateChildControls()
        {
            var auth = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ServersAndEnvironments_Manage);

            this.MainContent.Add(
                new PickList(
                    from c in ExtensionsManager.GetComponentsByBaseClass<EventListenerBase>()
                    where !c.ComponentType.IsDefined(typeof(ObsoleteAttribute))
                    where auth || ReflectionExtensions.GetCustomAttribute<EventListenerPropertiesAttribute>(c.ComponentType)?.RequiresManageAllPrivileges == false
                    orderby c.Name
                    select new PickListItem(CreateOrEditEventListenerPage.BuildUrl(c.ComponentType), c.Name, c.Description )
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );

        }

        /// <summary>
        /// Blocks only missing or anonymous users; the privilege filtering is applied to the list
        /// items instead.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            var user = WebUserContext.UserInfo;

            if (user == null || user == UserDirectory.AnonymousUser)
                throw new System.Security.SecurityException("You must be logged in to view this page.");
        }
    }
}
