/*
 * Builds the modal issue-tracking settings page for one application, which a Knockout container
 * renders on the client through the IssueTrackerSettingsPage.Init entry point. On the server the
 * page loads the application and the issue-tracking providers. It passes the script flags, links
 * to related pages, HTML descriptions of the configured provider and filter, the last sync date
 * and the user's permission results. Two helpers turn the stored provider id and filter XML into
 * that HTML, and either falls back to an error text if loading fails. A static Ajax method flips
 * whether BuildMaster's own issues are allowed, saves that with the other tracker settings
 * unchanged, and redirects back here.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.IssueTrackerConnections;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.PageComponents;
using Privobex.BuildMaster.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [Tag("issue-tracking")]
    [SecuredTaskRequired(SecuredTask.IssueTracking_ViewIssues)]
    [ApplicationCanonicalUrl("/issues/settings")]
    [ApplicationNavigationCategory(Controls.CoreLayout.PrimaryApplicationNavigationCategory.Settings)]
    [ModalPage(Width = 700, Height = 400)]
    internal sealed class IssueTrackerSettingsPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Takes only the application id; ToggleAllowBuildMasterIssues uses it to send the browser
        /// back to this page after a toggle.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<IssueTrackerSettingsPage>(applicationId);
        }
        protected override void CreateChildControls()
        {
            var app = DB.Applications_GetApplication(this.ApplicationId);
            // For example, an application named Web gives the title "Web Issue Tracking Settings".
            this.Title = app.Application_Name + " Issue Tracking Settings";

            // Only whether this list is empty is used, passed to the script as NoIssueTrackers.
            var providers = DB.Providers_GetProviders(ProviderTypes.IssueTracking);

            // CreateNewProviderUrl is passed only to users who can perform Admin_Providers and is
            // null otherwise. The view and manage flags are checked against this application's id.
            // BuildMasterEnabled casts the stored indicator to bool, and
            // BuildMasterEnabledCallback wraps ToggleAllowBuildMasterIssues as a delegate the
            // client side can call.
            this.MainContent.Add(
                new KnockoutContainer(this)
                {
                    EntryPoint = "IssueTrackerSettingsPage.Init",
                    AdditionalDependencies =
                    {
                        PrivobexLibWebCR.inedojq_frameddialog,
                        PrivobexLibWebCR.select2,
                        WebResources.dp_util_js
                    },
                    InputArguments = new
                    {
                        NoIssueTrackers = !providers.Any(),
                        CreateNewProviderUrl = WebUserContext.CanPerformTask(SecuredTask.Admin_Providers) ? SelectNewProviderTypePage.BuildUrl(ProviderTypes.IssueTracking) : null,

                        HasIssueTracker = (app.IssueTracking_Provider_Id != null),
                        SetProviderUrl = EditIssueTrackingProviderPage.BuildUrl(this.ApplicationId),
                        ApplicationId = this.ApplicationId,
                        Provider = GetIssueTrackerName(app.IssueTracking_Provider_Id),
                        Filter = GetIssueTrackerFilterDescription(app.IssueTracking_Filter_Configuration),
                        SetFilterUrl = EditIssueTrackerFilterPage.BuildUrl(this.ApplicationId),
                        ManualSyncUrl = SyncIssuesPage.BuildUrl(this.ApplicationId),
                        IssuesUrl = IssuesOverviewPage.BuildUrl(this.ApplicationId),
                        CreateBuildMasterIssueUrl = CreateOrEditIssuePage.BuildUrl(this.ApplicationId),
                        SynchronizedDateText = app.Issues_LastSynchronized_Date.FormatUtcDateTime().CoalesceStr("(never)"),
                        CanViewIssues = WebUserContext.CanPerformTask(SecuredTask.IssueTracking_ViewIssueDetails, applicationId: this.ApplicationId),
                        CanManageIssues = WebUserContext.CanPerformTask(SecuredTask.IssueTracking_ManageIssues, applicationId: this.ApplicationId),

                        BuildMasterEnabled = (bool)app.IssueTracking_AllowBuildMasterIssues_Indicator,
                        BuildMasterEnabledCallback = WUtil.CreateDelegate(ToggleAllowBuildMasterIssues)
                    }
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
        /// <summary>
        /// A missing provider id gives an empty string. Otherwise the provider is created from its
        /// id and disposed by the using block. If it is an IssueTrackerConnectionBase, its
        /// description rendered as HTML is returned; for any other provider, its ToString text is
        /// HTML-encoded.
        /// </summary>
        private static string GetIssueTrackerName(int? providerId)
        {
            if (providerId == null)
                return string.Empty;

            // Any exception from creating or describing the provider is turned into a message, so
            // a stale or broken provider id still lets the settings page render.
            try
            {
                using (var provider = Util.Providers.CreateProviderFromId<IssueTrackingProviderBase>(providerId.Value))
                {
                    var conn = provider as IssueTrackerConnectionBase;
                    return conn != null ? conn.GetDescription().ToHtml() : HttpUtility.HtmlEncode(provider.ToString());
                }
            }
            catch (Exception ex)
            {
                return "Invalid Issue Tracking Provider ID: " + ex.Message;
            }
        }
        /// <summary>
        /// A null configuration shows "(not configured)". Otherwise the persisted XML is
        /// deserialized, cast to IssueTrackerApplicationConfigurationBase and described as HTML.
        /// </summary>
        private static string GetIssueTrackerFilterDescription(string filterConfiguration)
        {
            if (filterConfiguration == null)
                return "(not configured)";
            
            // Malformed XML and a failed cast are both caught here and reported as text instead of
            // failing the page.
            try
            {
                return ((IssueTrackerApplicationConfigurationBase)Persistence.DeserializeFromPersistedObjectXml(filterConfiguration)).GetDescription().ToHtml();
            }
            catch (Exception ex)
            {
                return "Invalid Issue Tracker Filter: " + ex.Message;
            }
        }

        /// <summary>
        /// The page itself needs only IssueTracking_ViewIssues, so this method checks
        /// IssueTracking_ManageIssues on its own, for the application id taken from the query
        /// string.
        /// </summary>
        [ForceManualTaskValidation]
        [AjaxMethod]
        private static void ToggleAllowBuildMasterIssues(HttpContext context)
        {
            // int.Parse throws if the applicationId query value is missing or not a whole number,
            // before any privilege check or database call.
            int applicationId = int.Parse(context.Request.QueryString["applicationId"]);
            WebUserContext.ValidatePrivileges(SecuredTask.IssueTracking_ManageIssues, null, applicationId, null, null);

            var app = DB.Applications_GetApplication(applicationId);
            if (app == null)
                throw new InvalidOperationException("Application not found.");

            // The provider id, category list and filter configuration are written back exactly as
            // read, so only the indicator changes. No becomes Yes, and any other value becomes No.
            DB.Applications_SetIssueTracker(
                app.Application_Id,
                app.IssueTracking_Provider_Id,
                app.IssueTracking_CategoryIdList_Text,
                app.IssueTracking_Filter_Configuration,
                app.IssueTracking_AllowBuildMasterIssues_Indicator == YNIndicator.No ? YNIndicator.Yes : YNIndicator.No
            );

            // The issue pages read the application through the cache.
            ApplicationCache.Invalidate();

            // Sends the browser back to this settings page for the same application once the
            // change is saved.
            context.Response.Redirect(BuildUrl(applicationId));
        }
    }
}
