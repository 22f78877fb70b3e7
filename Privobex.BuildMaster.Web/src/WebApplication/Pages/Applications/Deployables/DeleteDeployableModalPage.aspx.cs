/*
 * Confirms and performs deletion of one deployable in the current application. The deployable is
 * loaded by DeployableId and must belong to the application in the URL, otherwise a 404 is thrown.
 * Clicking the delete button purges the deployable's data through a stored procedure and closes
 * the modal. Creating child controls has no side effect; data is removed only in the click
 * handler.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Data;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [SecuredTaskRequired(SecuredTask.ManageDeployablesAndConfigurations)]
    [ModalPage]
    [PageFree.ApplicationCanonicalUrl("/deployables/delete")]
    [Tag("deployables")]
    internal sealed class DeleteDeployableModalPage : ApplicationPageBase
    {
        public DeleteDeployableModalPage()
        {
        }

        /// <summary>
        /// Returns null, so no primary navigation category is given for this modal.
        /// </summary>
        public override PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get { return null; }
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// The application id goes to the base URL builder; the deployable id is added as the
        /// DeployableId argument.
        /// </summary>
        public static string BuildUrl(int applicationId, int deployableId)
        {
            return BuildBaseUrl<DeleteDeployableModalPage>(applicationId, Arg("DeployableId", deployableId));
        }

        [QueryStringArgument]
        public int DeployableId { get; set; }

        protected override void CreateChildControls()
        {
            // First throws when the procedure returns no row, so an unknown id fails here before
            // the ownership check.
            var deployableInfo = StoredProcs.Applications_GetDeployable(DeployableId).Execute().First();
            // Stops a deployable of another application from being deleted through this
            // application's URL; the error comes before the button exists.
            if (deployableInfo.Application_Id != this.ApplicationId)
                throw new System.Web.HttpException(404, "Deployable not found.");
            this.Title = "Delete " + deployableInfo.Deployable_Name + " Deployable";

            var deleteButton = new PostBackButtonLink
            {
                InnerText = "Delete Deployable"
            };

            // Runs on postback. The purge happens first, and only after it returns is the modal
            // closed, so a failing purge leaves the modal open.
            deleteButton.Click += (s, e) =>
            {
                StoredProcs.Applications_PurgeDeployableData(DeployableId).ExecuteNonQuery();
                this.CloseModalWindow();
            };

            // The warning lists what the purge removes: deployment plans, configuration files and
            // change scripts.
            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Controls = { new System.Web.UI.LiteralControl("Deleting a deployable is permanent and cannot be undone.<br /><br />This will remove the deployable as well as deployment plans, configuration files, and change scripts associated with the deployable. Are you sure you want to delete this deployable?") }
                },
                new ActionButtonContainer(deleteButton, new CloseModalButtonLink())
            );
        }
    }
}
