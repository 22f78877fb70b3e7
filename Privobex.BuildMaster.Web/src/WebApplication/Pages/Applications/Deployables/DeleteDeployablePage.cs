/*
 * A modal page asks for confirmation, then permanently removes a deployable and the data tied to
 * it. The deployable comes from a query-string id. Its row is loaded lazily once and shared by the
 * application-based security check and the page title, so both read the same record. The delete
 * button posts back, purges by id and closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [ModalPage]
    [CanonicalUrl("/deployables/delete")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDeployable)]
    internal sealed class DeleteDeployablePage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Holds the deployable lookup so the database is queried at most once per page instance,
        /// whichever of the security check or CreateChildControls reads it first.
        /// </summary>
        private Lazy<Data.Tables.Deployables> getDeployable;

        public DeleteDeployablePage()
        {
            // The lambda reads DeployableId when first evaluated, not at construction, so the
            // query-string argument must already be bound by then; First throws if no row matches.
            this.getDeployable = new Lazy<Data.Tables.Deployables>(() => DB.Applications_GetDeployable(this.DeployableId).First());
        }

        [QueryStringArgument]
        public int DeployableId { get; set; }

        /// <summary>
        /// Access is judged against the application that owns the deployable, taken from the same
        /// lazy lookup.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getDeployable.Value.Application_Id;

        public static string BuildUrl(int deployableId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteDeployablePage>(Arg(nameof(DeployableId), deployableId));
        }

        protected override void CreateChildControls()
        {
            var deployable = getDeployable.Value;

            this.Title = "Delete " + deployable.Deployable_Name + " Deployable";

            var posBackLink = new PostBackButtonLink(
                "Delete Deployable",
                () =>
                {
                    // Purges by the query-string id rather than through the loaded row.
                    DB.Applications_PurgeDeployableData(this.DeployableId);
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Deleting a deployable is permanent."),
                    new P("This will remove the deployable as well as deployment plans, configuration files, and change scripts associated with the deployable. Are you sure you want to delete this deployable?")
                ),
                new ActionButtonContainer(
                    posBackLink,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
