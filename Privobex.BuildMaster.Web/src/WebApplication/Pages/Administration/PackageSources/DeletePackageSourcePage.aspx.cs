/*
 * Shows a modal confirmation for deleting one package source, identified by the PackageSourceId
 * query-string argument. The source is loaded first to get its name for the title. The red
 * button's click handler deletes by that id and closes the modal.
 */
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Security;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.PackageSources
{
    [CanonicalUrl("/administration/package-sources/delete")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePackageSources)]
    [ModalPage(MinimumWidth = 500)]
    internal sealed class DeletePackageSourcePage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int PackageSourceId { get; set; }

        public static string BuildUrl(int packageSourceId)
        {
            return HttpArgumentProvider.BuildUrl<DeletePackageSourcePage>(Arg("PackageSourceId", packageSourceId));
        }

        protected override void CreateChildControls()
        {
            // When no source matches the id, the method returns before adding any controls, so the
            // modal body stays empty and no delete button exists.
            var source = DB.PackageSources_GetPackageSource(this.PackageSourceId);
            if (source == null)
                return;

            this.Title = $"Delete {source.PackageSource_Name} Package Source";

            var deleteButton = new PostBackButtonLink { InnerText = "Delete Package Source" };
            deleteButton.Classes.Add("red");
            deleteButton.Click += (s, e) =>
            {
                // Deletes by the query-string id again rather than by the loaded row, which is not
                // in scope when the postback runs.
                DB.PackageSources_DeletePackageSource(this.PackageSourceId);
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                InfoBox.Warning("Deleting package sources cannot be undone."),
                new ActionButtonContainer(
                    deleteButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
