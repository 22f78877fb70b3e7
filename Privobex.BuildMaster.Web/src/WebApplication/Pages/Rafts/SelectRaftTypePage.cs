/*
 * Offers every installed raft repository type in a modal pick list sorted by name. Choosing one
 * opens EditRaftPage with that type in the query string, which is its create path because no
 * RaftId is supplied.
 */
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [ModalPage]
    [CanonicalUrl("/administration/rafts/new")]
    [PageTitle("Select Raft Type to Create")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageRafts)]
    internal sealed class SelectRaftTypePage : BuildMasterSimplePage
    {
        internal static string BuildUrl() => HttpArgumentProvider.BuildUrl<SelectRaftTypePage>();

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new PickList(
                    from r in ExtensionsManager.GetComponentsByBaseClass<RaftRepository2>().OrderBy(r => r.Name)
                    select new PickListItem(EditRaftPage.BuildUrl(r.ComponentType), r.Name, r.Description)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
