/*
 * A modal page asks for confirmation, then removes one application's reference to an imported
 * deployable. Both ids come from the query string. The security check uses the application id
 * directly, and the deployable is looked up only to show its names in the title and message. The
 * post-back button deletes the reference for that pair of ids and closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [ModalPage]
    [CanonicalUrl("/deployables/delete-imported")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDeployable)]
    internal sealed class DeleteImportedDeployablePage : BuildMasterSimplePage, ISecuredByApplication
    {
        [QueryStringArgument]
        public int ApplicationId { get; set; }
        [QueryStringArgument]
        public int DeployableId { get; set; }

        /// <summary>
        /// Access is checked against the application id given in the query string, not one read
        /// from the deployable row.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => ApplicationId;

        public static string BuildUrl(int applicationId, int deployableId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteImportedDeployablePage>(Arg(nameof(ApplicationId), applicationId), Arg(nameof(DeployableId), deployableId));
        }

        protected override void CreateChildControls()
        {
            // First throws if no deployable matches; this lookup runs again on the post-back
            // request.
            var deployable = DB.Applications_GetDeployable(this.DeployableId).First();

            this.Title = "Delete " + deployable.Deployable_Name + " Imported Deployable Reference";

            var posBackLink = new PostBackButtonLink(
                "Delete Imported Deployable Reference",
                () =>
                {
                    // Both ids are passed, so the deletion is scoped to this deployable within
                    // this application.
                    DB.Applications_DeleteImportedDeployable(deployable.Deployable_Id, this.ApplicationId);
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                InfoBox.Info(
                    new P("This will remove the reference to the " + deployable.Deployable_Name + " deployable in the " + deployable.Application_Name + " application.")
                ),
                new ActionButtonContainer(
                    posBackLink,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
