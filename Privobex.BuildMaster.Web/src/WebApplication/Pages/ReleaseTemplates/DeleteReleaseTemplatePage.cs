/*
 * Modal confirmation page that deletes one release template, named by a RaftItemId in the query
 * string. The page is secured by that id's application. It looks the item up first and, if the
 * item is gone, closes the modal without drawing anything. Otherwise it shows a warning with the
 * item's name and a red button whose postback deletes the item and closes the modal.
 */
using System;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates
{
    [SecuredTaskRequired(BuildMasterSecuredTask.EditApplications)]
    [ModalPage]
    [CanonicalUrl("/release-templates/delete")]
    [PageTitle("Delete Release Template")]
    internal sealed class DeleteReleaseTemplatePage : BuildMasterSimplePage, ISecuredByApplication
    {
        [RaftItemIdQueryStringArgument(ItemType = RaftItemType.ReleaseTemplate)]
        public RaftItemId ReleaseTemplateId { get; set; }

        int? ISecuredByApplication.ApplicationId => (int?)this.ReleaseTemplateId.ApplicationId;

        public static string BuildUrl(RaftItemId releaseTemplateId)
        {
            return BuildHttpArgsUrl<DeleteReleaseTemplatePage>(Arg("ReleaseTemplateId", releaseTemplateId));
        }

        protected override void CreateChildControls()
        {
            var itemResult = RaftItems.GetItem(this.ReleaseTemplateId);
            // An item that no longer exists, for example one deleted from another window, closes
            // the modal at once. The return skips building the confirmation controls.
            if (!itemResult.Exists)
            {
                this.CloseModalWindow();
                return;
            }

            var deletePostBackLink = new PostBackButtonLink(
                "Delete Release Template",
                () =>
                {
                    // Deletes by the query-string id, not by the looked-up result. The modal
                    // closes only after the delete call returns.
                    RaftItems.DeleteItem(this.ReleaseTemplateId);
                    this.CloseModalWindow(true);
                }
            )
            {
                // Classes that style the button as a solid red button.
                Class = "button solid red"
            };

            // itemResult.Name is passed as a child of the paragraph, so the confirmation shows the
            // stored template's name.
            this.MainContent.Add(
                InfoBox.Warning(
                    new P { "Are you sure you want to delete the \"", itemResult.Name, "\" release template? This cannot be undone." }
                ),
                new ActionButtonContainer(
                    deletePostBackLink,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
