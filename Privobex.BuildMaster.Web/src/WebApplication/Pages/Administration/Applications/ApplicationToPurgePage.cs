/*
 * Shows a modal pick list of every application returned by Applications_GetApplications(null);
 * each entry links to PurgeApplicationPage for that application's id. Access requires the
 * PurgeApplications task, and the page is marked as not needing a license.
 */
using System.Web.UI;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Editors;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [LicenseNotRequired]
    [Privobex.BuildMaster.Web.Security.SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.PurgeApplications)]
    [ModalPage]
    [PageTitle("Purge Application")]
    [Tag("applications")]
    [CanonicalUrl("/administration/applications/purge/select")]
    internal sealed class ApplicationToPurgePage : CanonicalPageBase
    {
        /// <summary>
        /// Builds the url.
        /// </summary>
        public static string BuildUrl()
        {
            // Builds the page address with no arguments, since the page takes no input.
            return BuildBaseUrl<ApplicationToPurgePage>();
        }

        /// <summary>
        /// Gets the target client resource version.
        /// </summary>
        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq171; }
        }

        /// <summary>
        /// Creates all child controls and validators.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The heading warns that purging deletes every kind of history tied to the application
            // and cannot be undone.
            MainContent.Add(new PageHeading { Description = "Select an application to purge. All build/release history, schedules, configuration files, change scripts, events, and permissions associated with this application will be permanently and irrevocably deleted!" });
            // Titles read "group: name", using "(ungrouped)" when the group name is null, so an
            // application named Web with no group shows as "(ungrouped): Web".
            MainContent.Add(new ItemPickList<Applications_Extended>
            {
                ItemCollectionSource = Data.StoredProcs.Applications_GetApplications(null).Execute(),
                GetItemTitle = a => string.Format("{0}: {1}", a.ApplicationGroup_Name ?? "(ungrouped)", a.Application_Name),
                GetItemNavigateUrl = a => PurgeApplicationPage.BuildUrl(a.Application_Id)
            },
            new ActionButtonContainer(
                new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
            )
            );
        }
    }
}
