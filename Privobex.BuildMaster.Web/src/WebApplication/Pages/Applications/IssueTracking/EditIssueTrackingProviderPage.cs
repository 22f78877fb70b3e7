/*
 * Lets a user choose which issue tracking provider an application uses and saves that choice. The
 * page seeds a provider picker with the application's stored provider. On save, the choice is
 * written through DB.Applications_SetIssueTracker. The user is then either sent on to the filter
 * page or the modal closes, depending on whether a new, non-empty provider was picked.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.PageComponents;
using Privobex.BuildMaster.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.DataEntryControls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleLists;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [SecuredTaskRequired(SecuredTask.EditSettings)]
    [ApplicationCanonicalUrl("/issue-tracking/edit-provider")]
    [PageTitle("Edit Application Issue Tracker")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 300)]
    internal sealed class EditIssueTrackingProviderPage : ApplicationPageBase
    {
        /// <summary>
        /// Only the application id goes into the URL, because the page reads nothing else from the
        /// query string.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<EditIssueTrackingProviderPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // ShowEmptyOption lets the user choose no tracker, which leaves ProviderId null.
            var ddlIssueTrackers = new ActionProviderPicker
            {
                ApplicationId = this.ApplicationId,
                ProviderTypeCode = ProviderTypes.IssueTracking,
                ProviderId = this.ApplicationRow.IssueTracking_Provider_Id,
                AllowNameEntry = false,
                ShowEmptyOption = true
            };

            var btnSave = new PostBackButtonLink { InnerText = "Save Issue Tracker Settings" };
            btnSave.Click += (s, e) =>
            {
                // Compared before saving, because ApplicationRow still holds the stored provider
                // at this point.
                bool providerChanged = this.ApplicationRow.IssueTracking_Provider_Id != ddlIssueTrackers.ProviderId;
                // The second and fifth arguments are passed as null. The stored filter
                // configuration is kept only when the provider is unchanged, so switching
                // providers, or clearing the tracker, stores a null filter.
                DB.Applications_SetIssueTracker(
                    this.ApplicationId,
                    ddlIssueTrackers.ProviderId,
                    null,
                    providerChanged ? null : this.ApplicationRow.IssueTracking_Filter_Configuration,
                    null
                );

                // A newly chosen, non-empty provider has no filter yet, so the user goes straight
                // to the filter page. Clearing the tracker or keeping the same one just closes the
                // dialog.
                if (providerChanged && ddlIssueTrackers.ProviderId != null)
                {
                    // This runs after the save, so the filter page finds the new provider already
                    // stored for the application.
                    this.RedirectAndCompleteRequest(EditIssueTrackerFilterPage.BuildUrl(this.ApplicationId));
                }
                else
                {
                    this.CloseModalWindow(true);
                }
            };

            // The form holds only the picker; everything the dialog saves is read from it in
            // btnSave's click handler.
            this.MainContent.Add(
                new SlimFormField("Issue tracking provider:", ddlIssueTrackers),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
