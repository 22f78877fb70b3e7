/*
 * A modal page confirms deleting one plan, identified by a raft item id read from the query
 * string. The application check uses the application carried inside that id, so no lookup is
 * needed before rendering. The warning names the plan by the id's item name. The button's async
 * handler closes the modal and then awaits RaftItems.DeleteItemAsync.
 */
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/delete")]
    [ModalPage]
    [PageTitle("Delete Plan")]
    internal sealed class DeletePlanPage : BuildMasterSimplePage, ISecuredByApplication
    {
        public static string BuildUrl(RaftItemId planId)
        {
            // The id is written through Arg and read back by the RaftItemIdQueryStringArgument
            // binding on PlanId.
            return HttpArgumentProvider.BuildUrl<DeletePlanPage>(
                Arg(nameof(PlanId), planId)
            );
        }

        [RaftItemIdQueryStringArgument]
        public RaftItemId PlanId { get; set; }

        int? ISecuredByApplication.ApplicationId => this.PlanId.ApplicationId;

        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink(
                "Delete Plan",
                async (s, e) =>
                {
                    // The close is requested before the delete is awaited, so it is issued
                    // whatever DeleteItemAsync later does.
                    this.CloseModalWindow(true);
                    await RaftItems.DeleteItemAsync(this.PlanId);
                }
            );

            this.MainContent.Add(
                InfoBox.Warning(
                    new P(new B("Are you sure you want to delete " + this.PlanId.ItemName + "?")),
                    new P("Deleting a plan will affect pipeline stages that reference it. Are you sure you want to delete this plan?")
                ),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
