/*
 * Renders the form for editing an application's name, description and group, prefilled from the
 * current application record. A save click writes all three values in one database call, but only
 * after page validation passes. It then clears the application and user caches so cached copies of
 * the old values are dropped. The form sits under the settings tabs with Basic selected.
 */
using System;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings
{
    [ApplicationCanonicalUrl("/settings/basic")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    [PageTitle("Basic Application Settings")]
    internal sealed class ApplicationBasicSettingsPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Builds this page's address for one application id through the base page's generic
        /// helper.
        /// </summary>
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ApplicationBasicSettingsPage>(applicationId);

        protected override void CreateChildControls()
        {
            var application = this.ApplicationInfo;

            var txtApplicationName = new SimpleInput
            {
                Required = true,
                Value = application.Application_Name,
                ServerValidate = val =>
                {
                    // Looks up the typed name in the application cache; a hit that belongs to a
                    // different application counts as a duplicate.
                    var existingApp = ApplicationCache.GetApplication(val);
                    // For application 5, a name already held by application 7 fails, while
                    // re-saving application 5's own name finds id 5 and passes.
                    if (existingApp != null && existingApp.Application_Id != this.ApplicationId)
                    {
                        return new ValidationResults(false, "Application names must be unique");
                    }
                    // Every other case, including no match at all, returns default rather than a
                    // failing result.
                    return default;
                }
            };

            var txtApplicationDescription = new MarkdownTextInput { Text = application.Application_Description };
            var ddlApplicationGroup = new ApplicationGroupPicker { Text = application.ApplicationGroup_Name };

            var btnUpdate = new PostBackButtonLink { InnerText = "Save Basic Settings" };
            btnUpdate.Click += (s, e) =>
            {
                // Stops the save when any validator has failed, including the uniqueness check
                // above, so a duplicate or empty name never reaches the database.
                if (!this.IsValid)
                    return;

                Data.DB.Applications_EditApplication(
                    Application_Id: this.ApplicationId,
                    Application_Name: txtApplicationName.Value,
                    Application_Description: txtApplicationDescription.Text,
                    ApplicationGroup_Id: ddlApplicationGroup.GetOrCreateApplicationGroup()
                );
                // Both caches are cleared only after the write has run, so entries holding the
                // previous name or group are not left behind for later lookups.
                ApplicationCache.Invalidate();
                UserContext.InvalidateCache();
            };

            this.MainContent.Add(new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Basic, this.ApplicationId),
                    new TitledContainer("Basic Settings",
                        new SlimFormField("Application name:", txtApplicationName),
                        new SlimFormField("Application description:", txtApplicationDescription) { HelpText = "Application description is rendered using Markdown." },
                        new SlimFormField("Group membership:", ddlApplicationGroup)
                    ) { Style = "width: 100%; float: left; margin-right: 20px;" },
                    new Div(" ") { Style = "clear: both; "},
                    new ActionButtonContainer(btnUpdate)
                )
            );
        }
    }
}
