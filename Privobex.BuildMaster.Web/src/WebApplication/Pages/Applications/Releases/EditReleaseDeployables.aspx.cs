/*
 * Modal page that edits which deployables are included in one release. It loads the release from
 * the page's application and the query-string release number, then seeds a picker with the
 * release's current deployables. When Save is clicked, the picker's selection is sent to the
 * release API. The page then either closes the modal and refreshes its parent, or redirects to
 * ReturnUrl.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.WorkflowDetails;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [ModalPage(Height = 500, Width = 750)]
    [Tag("change-controls")]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/releases/edit-release-deployables")]
    [ApplicationNavigationCategory(Controls.CoreLayout.PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    internal sealed class EditReleaseDeployablesPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Required query-string value. It identifies the release both when the page is built and
        /// again inside the Save handler.
        /// </summary>
        [QueryStringArgument]
        public string ReleaseNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Optional. It is used after saving only when it is non-empty and passes WUtil.IsLocalUrl.
        /// </summary>
        [QueryStringArgument( IsOptional = true )]
        public string ReturnUrl
        {
            get;
            set;
        }


        /// <summary>
        /// Builds a link to this page. The returnUrl argument can be left null when the caller
        /// wants the modal to close after saving.
        /// </summary>
        public static string BuildUrl( int applicationId, string releaseNumber, string returnUrl = null )
        {
            return BuildBaseUrl<EditReleaseDeployablesPage>( applicationId,
                Arg( nameof( ReleaseNumber ), releaseNumber ),
                Arg( nameof( ReturnUrl ), returnUrl )
            );
        }

        protected override void CreateChildControls()
        {
            var release = DB.Releases_GetReleaseSlim( ApplicationId, this.ReleaseNumber );
            // The deployables lookup uses the ids from the loaded release row rather than the raw
            // query-string values.
            var existingDeployables = DB.Releases_GetReleaseDeployables( release.Application_Id, release.Release_Id );

            this.Title = $"Edit Release {release.Release_Name} Deployables";

            var saveButton = new PostBackButtonLink { InnerText = "Save" };
            var ctlReleaseDeployables = new ReleaseDeployablesPicker( release, existingDeployables );

            // This runs on the Save postback. The update is keyed by application id and release
            // number, not by release id.
            saveButton.Click += ( s, e ) =>
            {
                Privobex.BuildMaster.API.Releases.UpdateReleaseDeployables( this.ApplicationId, this.ReleaseNumber, ctlReleaseDeployables.GetReleaseDeployables() );

                // An empty or non-local ReturnUrl falls back to closing the modal, so the redirect
                // branch only ever receives local URLs.
                if( string.IsNullOrEmpty( this.ReturnUrl ) || !WUtil.IsLocalUrl( this.ReturnUrl ) )
                {
                    this.CloseModalWindow( refreshParent: true );
                }
                else
                {
                    this.Context.Response.Redirect( this.ReturnUrl );
                }
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Notify, new P("Note that by changing the deployables that are included with this release, a new build may need to be created if there are artifacts missing for the newly-added deployable.")),
                new SlimFormField("Release deployables:", ctlReleaseDeployables),
                new ActionButtonContainer(saveButton, new CloseModalButtonLink())
            );

        }
    }
}
