/*
 * Modal page that lists the user directory types found among loaded extension components and
 * excludes the hybrid type. Picking a type only opens the create/edit page in create mode for that
 * type. Cancel closes the modal without doing anything.
 */
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility.UserDirectories;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    [PageTitle("Create New User Directory")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 350)]
    [CanonicalUrl("/administration/security/create-new-directory")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageUserDirectories)]
    internal sealed class SelectNewUserDirectoryTypePage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<SelectNewUserDirectoryTypePage>();
        }

        /// <summary>
        /// One entry for each loaded UserDirectory component except the hybrid type. Each entry
        /// opens the edit page in create mode for that type, so nothing is saved by picking.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The hybrid type is left out by an exact type comparison, so a class derived from it
            // would still be listed. Each item shows the component's name and description.
            this.MainContent.Add(
                new PickList(
                    from e in ExtensionsManager.GetComponentsByBaseClass<UserDirectory>()
                    where e.ComponentType != typeof(Privobex.Extensions.UserDirectories.HybridUserDirectory)
                    select new PickListItem(
                        CreateOrEditUserDirectoryPage.BuildUrl(e.ComponentType),
                        e.Name,
                        e.Description
                    )
                ),
                new ActionButtonContainer(new CloseModalButtonLink("Cancel"))
            );
        }
    }
}
