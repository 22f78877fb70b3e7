/*
 * Shows a modal that confirms deleting one container source, chosen by the ContainerSourceId
 * query-string argument, and deletes it when the red button posts back. The source is loaded first
 * so the title can name it. The click handler then deletes by the same id and closes the modal.
 */
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ContainerSources
{
    [CanonicalUrl("/administration/container-sources/delete")]
    [ModalPage(MinimumWidth = 500)]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminGeneral)]
    internal sealed class DeleteContainerSourcePage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ContainerSourceId { get; set; }

        /// <summary>
        /// Builds this page's link with the id as the only query-string argument; callers use it to
        /// open the confirmation modal for a given source.
        /// </summary>
        public static string BuildUrl(int containerSourceId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteContainerSourcePage>(
                Arg("ContainerSourceId", containerSourceId)
            );
        }

        protected override void CreateChildControls()
        {
            // When no source matches the id, the method returns before the title, warning or
            // buttons are added, so the modal shows no delete button at all.
            var source = DB.ContainerSources_GetContainerSource(this.ContainerSourceId, null);
            if (source == null)
                return;

            this.Title = "Delete " + source.ContainerSource_Name + " Container Source";

            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Delete Container Source"
            };
            btnDelete.Classes.Add("red");
            // The handler runs on postback and deletes by the query-string id, not by the loaded
            // object, then closes the modal.
            btnDelete.Click += (s, e) =>
            {
                DB.ContainerSources_DeleteContainerSource(this.ContainerSourceId);
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                InfoBox.Warning("Deleting container sources cannot be undone."),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
