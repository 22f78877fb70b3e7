/*
 * Builds the advanced settings form for one application and saves it back. The page loads the
 * application row and its XML configuration, or a blank configuration when none can be parsed, and
 * seeds each control from them. Save rewrites the configuration, build number scheme and raft
 * inside one transaction. Restore and Deactivate flip the application's active flag and reload
 * this page. All three handlers close over the controls and the configuration object built in the
 * same CreateChildControls call, so they read whatever those controls hold when the click runs.
 */
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.SetupTemplates;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.SetupTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [CanonicalUrl("/settings/advanced")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterSettings)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [PageTitle("Advanced Application Settings")]
    internal sealed class AdvancedApplicationSettingsPage : BuildMasterSimplePage, IApplicationHandler
    {
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Produces this page's URL for an application; the Restore and Deactivate handlers
        /// redirect here so the page is rebuilt with the new active state.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId)
        {
            return BuildMasterSimplePage.BuildUrlBase<AdvancedApplicationSettingsPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // The cache is cleared before reading, so the row fetched next is loaded after the
            // clear rather than taken from an earlier cached entry. That row includes the active
            // flag that decides whether Deactivate or the Restore box is shown.
            ApplicationCache.Invalidate();

            var application = ApplicationCache.GetApplication(this.ApplicationId);
            // When TryCreate yields null the page works on a fresh configuration, so every control
            // below still has a value to show and Save has an object to fill.
            var appConfig = ApplicationConfiguration.TryCreate(application) ?? new ApplicationConfiguration();

            var chkAllowInternalIssues = new SimpleCheckBox
            {
                Text = "Allow issues to be created in the internal issue tracker",
                Checked = appConfig.AllowBuildMasterIssues
            };

            // The blank first entry is kept at index 0 because the templates are inserted at index
            // 1, and it stays the selection when no saved name matches.
            var ddlSetupTemplate = new SelectList(new SelectListItem(string.Empty));
            // Only active templates that TryCreate can turn into a SetupTemplate are listed. Each
            // shows its Title, or its stored name when Title is null, and uses the stored name as
            // value. An entry is pre-selected when its name equals the saved
            // QuickSettingsTemplateName ignoring case, so a saved 'java' selects 'Java'. With no
            // saved name nothing matches.
            ddlSetupTemplate.Items.InsertRange(
                1,
                from data in DB.SetupTemplates_GetSetupTemplates()
                where (bool)data.Active_Indicator
                select new { data, template = SetupTemplate.TryCreate(data) } into a
                where a.template != null
                select new SelectListItem(a.template.Title ?? a.data.SetupTemplate_Name, a.data.SetupTemplate_Name, a.data.SetupTemplate_Name.Equals(appConfig.QuickSettingsTemplateName, System.StringComparison.OrdinalIgnoreCase))
            );

            var btnSaveSettings = new PostBackButtonLink
            {
                InnerText = "Save Application Settings"
            };

            // Reactivates the application, then sends the browser back to this page so it is
            // rebuilt showing the application as active.
            var btnRestore = new PostBackButtonLink(
                "Restore Application",
                () =>
                {
                    DB.Applications_ReactivateApplication(this.ApplicationId);
                    this.Context.Response.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId));
                }
            );

            // Deactivate mirrors Restore by clearing the active flag and reloading this page. It
            // is visible only while the application is active, and the warning box holding Restore
            // only while it is inactive, so exactly one of the two is offered.
            var btnDeactivate = new PostBackButtonLink(
                "Deactivate",
                () =>
                {
                    DB.Applications_DeactivateApplication(this.ApplicationId);
                    this.Context.Response.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId));
                }
            )
            {
                Class = "button orange",
                Visible = application.Active_Indicator
            };

            // Option values are the BuildNumberSchemes constants, so the stored
            // BuildNumber_Scheme_Name selects the matching entry and the chosen value is passed
            // unchanged to Applications_EditApplicationAsync on save.
            var ctlBuildScheme = new Select(
                new Option("Sequential per release", BuildNumberSchemes.Sequential),
                new Option("Sequential per application", BuildNumberSchemes.Unique),
                new Option("Date-based", BuildNumberSchemes.DateTimeBased)
            )
            {
                SelectedValue = application.BuildNumber_Scheme_Name
            };

            var chkDisplayConfigurationFiles = new SimpleCheckBox
            {
                Text = "Display configuration files on navigation and other pages",
                Checked = appConfig.DisplayConfigurationFiles
            };

            var chkDisplayDatabases = new SimpleCheckBox
            {
                Text = "Display databases on navigation and other pages",
                Checked = appConfig.DisplayDatabases
            };

            var chkDisplayIssues = new SimpleCheckBox
            {
                Text = "Display issues on navigation and other pages",
                Checked = appConfig.DisplayIssues
            };

            // DefaultText is the same word the Save handler treats as no name: on save, 'Default'
            // in any casing is stored as null.
            var txtDefaultReleaseTemplateName = new SimpleInput
            {
                DefaultText = "Default",
                Value = appConfig.DefaultReleaseTemplateName
            };

            // Each option value is the enum member's name, which lets the Save handler turn the
            // selection back into ReleaseUsageSettings with Enum.Parse; for example 'Optional'
            // parses to ReleaseUsageSettings.Optional.
            var ddlReleaseSettings = new Select(
                new Option("Required (builds must be created in a release)", ReleaseUsageSettings.Required.ToString()),
                new Option("Optional (builds may be created without a release)", ReleaseUsageSettings.Optional.ToString()),
                new Option("Disabled (releases aren't used)", ReleaseUsageSettings.Disabled.ToString())
            )
            {
                SelectedValue = appConfig.ReleaseUsage.ToString()
            };

            var chkDisplayPipelines = new SimpleCheckBox
            {
                Text = "Display application-level pipelines on navigation",
                Checked = appConfig.DisplayPipelines
            };

            var chkDisplayPlans = new SimpleCheckBox
            {
                Text = "Display application-level plans on navigation",
                Checked = appConfig.DisplayPlans
            };

            // Lists every raft by name and selects the application's current raft; the Raft field
            // is shown only when there is more than one raft to choose from.
            var ddlRafts = new Select(DB.Rafts_GetRafts().Select(r => new Option(r.Raft_Name, r.Raft_Name)))
            {
                SelectedValue = application.Raft_Name
            };

            // Copies every control into the configuration object, then writes the application row
            // and the issue tracking indicator between BeginTransaction and CommitTransaction.
            btnSaveSettings.ClickAsync = async () =>
            {
                // An invalid page saves nothing and skips the redirect.
                if (!this.IsValid)
                    return;

                using (var db = new DB.Context())
                {
                    db.BeginTransaction();

                    appConfig = appConfig ?? new ApplicationConfiguration();
                    appConfig.QuickSettingsTemplateName = AH.NullIf(ddlSetupTemplate.SelectedValue?.Trim(), string.Empty);
                    appConfig.DisplayConfigurationFiles = chkDisplayConfigurationFiles.Checked;
                    appConfig.DisplayDatabases = chkDisplayDatabases.Checked;
                    appConfig.DisplayIssues = chkDisplayIssues.Checked;
                    appConfig.DisplayPipelines = chkDisplayPipelines.Checked;
                    appConfig.DisplayPlans = chkDisplayPlans.Checked;
                    appConfig.AllowBuildMasterIssues = chkAllowInternalIssues.Checked;
                    // For example 'DEFAULT' stores null, while 'Hotfix' is stored as entered.
                    appConfig.DefaultReleaseTemplateName = string.Equals(txtDefaultReleaseTemplateName.Value, "Default", System.StringComparison.OrdinalIgnoreCase) ? null : txtDefaultReleaseTemplateName.Value;
                    // Enum.Parse throws if the posted value is not a member name; each of the
                    // three options above supplies a valid name.
                    appConfig.ReleaseUsage = (ReleaseUsageSettings)System.Enum.Parse(typeof(ReleaseUsageSettings), ddlReleaseSettings.SelectedValue);
                    // Name, description and group are passed back as loaded at the start of this
                    // request. This call therefore changes only the build number scheme, the
                    // serialized configuration and the raft.
                    await db.Applications_EditApplicationAsync(
                        this.ApplicationId,
                        application.Application_Name,
                        application.Application_Description,
                        application.ApplicationGroup_Id,
                        null,
                        ctlBuildScheme.SelectedValue,
                        appConfig.SerializeToPersistedObjectXml(),
                        AH.NullIf(ddlRafts.SelectedValue, string.Empty)
                    );
                    // Internal issues are allowed by the application's issue tracking indicator, which the issue
                    // tracker settings page toggles; the other issue tracking settings are written back as stored.
                    db.Applications_SetIssueTracker(application.Application_Id, application.IssueTracking_Provider_Id, application.IssueTracking_CategoryIdList_Text, application.IssueTracking_Filter_Configuration, appConfig.AllowBuildMasterIssues);

                    db.CommitTransaction();
                }

                // Caches are cleared only after the commit, so the next load of this page reads
                // the saved row.
                ApplicationCache.Invalidate();
                WebUserContext.InvalidateCache();

                // Redirecting to the same raw URL, query string included, makes the browser
                // request the page again, and every control is rebuilt from the saved values.
                this.Context.Response.Redirect(this.Context.Request.RawUrl);
            };

            // Purge opens in a modal; when it closes the user is sent to the overview page rather
            // than back to this application's settings.
            var btnDelete = new OpenModalButtonLink(PurgeApplicationPage.BuildUrl(this.ApplicationId, false), "Purge...")
            {
                Class = "button red",
                RedirectToOnClose = BuildMasterOverviewPage.BuildUrl()
            };

            // Layout order is the navigation banner, then the settings tabs with Advanced
            // selected, then the inactive warning. One form field per area follows, including the
            // import origin shown as 'name vVersion' or a not-imported note. Last comes the button
            // row, with Deactivate and Purge grouped on the left and Backup and Save beside them.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Advanced, this.ApplicationId),
                    new InfoBox(
                        InfoBoxType.Warning,
                        new P("This application is currently inactive and preserved for historical purposes. It will not appear in any lists or reports throughout BuildMaster."),
                        new ActionButtonContainer(btnRestore)
                    )
                    {
                        Visible = !application.Active_Indicator
                    },
                    new SlimFormField(
                        "Setup Template:",
                        ddlSetupTemplate,
                        new Div(new A(SetupTemplatesOverviewPage.BuildUrl(), "Edit Setup Templates..."))
                    )
                    {
                        HelpText = "Defines and provides quick access to recommended settings ."
                    },
                    new SlimFormField(
                        "Builds:",
                        new Div(
                            new Div("Build number scheme:"),
                            ctlBuildScheme
                        )
                    ),
                    new SlimFormField(
                        "Deploy:",
                        new Div(chkDisplayPlans),
                        new Div(chkDisplayPipelines)
                    ),
                    new SlimFormField(
                        "Release:",
                        new Div(
                            new Div("Release usage:"),
                            new Div(ddlReleaseSettings)
                        ),
                        new Div(chkDisplayIssues),
                        new Div(chkAllowInternalIssues),
                        new Div(
                            new Div("Default release template name:"),
                            new Div(txtDefaultReleaseTemplateName)
                        )
                    ),
                    new SlimFormField("Configuration:", new Div(chkDisplayConfigurationFiles)),
                    new SlimFormField("Database:", new Div(chkDisplayDatabases)),
                    new SlimFormField("Raft:", ddlRafts)
                    {
                        Visible = ddlRafts.Items.Count > 1,
                        HelpText = "Updating an application's raft will not move contents to the new raft; change with caution."
                    },
                    new SlimFormField(
                        "Page Descriptions:",
                        new ModalHyperLink(EditPageDescriptionsPage.BuildUrl(this.ApplicationId), "Edit page descriptions...")
                    ),
                    new SlimFormField(
                        "Imported from:",
                        new Div(appConfig.ImportedPackageName + " v" + appConfig.ImportedPackageVersion) { Visible = !string.IsNullOrEmpty(appConfig.ImportedPackageName) },
                        new Div("Not imported from an application template") { Visible = string.IsNullOrEmpty(appConfig.ImportedPackageName) },
                        new Div(new ModalHyperLink(ExportTemplatePage.BuildUrl(this.ApplicationId, false), "Export as Application Template...")),
                        new Div(new ModalHyperLink(ApplyTemplatePage.BuildUrl(this.ApplicationId), "Apply Template..."))
                    ),
                    new ActionButtonContainer(
                        new LeftAlignedButtonContainer(
                            btnDeactivate,
                            btnDelete
                        ),
                        new OpenModalButtonLink(BackupApplicationsPage.BuildUrl(this.ApplicationId), "Backup...") { Class = "button" },
                        btnSaveSettings
                    )
                )
            );
        }
    }
}
