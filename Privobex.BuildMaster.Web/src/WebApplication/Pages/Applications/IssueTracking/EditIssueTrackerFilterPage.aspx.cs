/*
 * Shows a modal editor for the application-level filter of the application's issue tracker.
 * CreateChildControls needs a provider id on the application row and throws without one. It
 * creates the provider only to check whether it is an IssueTrackerConnectionBase, and redirects to
 * EditIssueTrackerPage if not. Otherwise it hosts a configuration editor initialized from the
 * application row, and the modal closes once the editor reports a save.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.IssueTrackerConnections;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls.Extensions;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [PageTitle("Edit Issue Tracker Application Filter")]
    [ModalPage(MinimumWidth=640, MinimumHeight=300)]
    [ApplicationCanonicalUrl("/issue-tracking/edit-filter")]
    [SecuredTaskRequired(Web.Security.SecuredTask.ApplicationManage)]
    internal sealed class EditIssueTrackerFilterPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<EditIssueTrackerFilterPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            if (ApplicationRow.IssueTracking_Provider_Id == null)
                throw new InvalidOperationException("There is no issue tracking provider configured for this application.");

            // The provider exists only for this type check and is disposed when the using block
            // ends.
            using (var provider = Util.Providers.CreateProviderFromId<IssueTrackingProviderBase>(ApplicationRow.IssueTracking_Provider_Id.Value))
            {
                if (!(provider is IssueTrackerConnectionBase))
                    this.Response.Redirect(EditIssueTrackerPage.BuildUrl(this.ApplicationId));
            }

            var filterEditor = new IssueTrackerApplicationConfigurationEditorHost();
            filterEditor.Initialize(ApplicationRow);
            // Closing waits for the editor's own save event, so a failed or cancelled save leaves
            // the modal open.
            filterEditor.ExtensionSaved += (s, e) => this.CloseModalWindow(true);
            this.MainContent.Add(filterEditor);
        }
    }
}
