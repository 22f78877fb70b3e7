/*
 * Modal step that lists every secure resource type found by the extensions manager, sorted by
 * name, and lets the user pick one. Each choice opens the edit page for a new resource of that
 * type, passing on the application id this dialog was opened with.
 */
using System.Linq;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.SecureResources;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources
{
    [ModalPage]
    [CanonicalUrl("/secure-resources/select-type")]
    [PageTitle("Select Secure Resource Type")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSecureResources)]
    internal sealed class SelectSecureResourceTypePage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Null when opened from the global context; the list page passes its effective scope here.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        public static string BuildUrl(int? applicationId = default) => HttpArgumentProvider.BuildUrl<SelectSecureResourceTypePage>(Arg("ApplicationId", applicationId));

        protected override void CreateChildControls()
        {
            // The type's description is shown under each name, and the cast application id goes to
            // the edit page unchanged.
            this.MainContent.Add(
                new PickList(
                    from c in ExtensionsManager.GetComponentsByBaseClass<SecureResource>()
                    orderby c.Name
                    select new PickListItem(EditSecureResourcePage.BuildUrl(c.ComponentType, (ApplicationId)this.ApplicationId), c.Name, c.Description)),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
