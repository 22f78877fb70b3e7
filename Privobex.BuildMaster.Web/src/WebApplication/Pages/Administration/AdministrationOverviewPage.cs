/*
 * Builds the administration landing page as one server-side control tree: a left column of grouped
 * link blocks, and a right column with the service status, recent log messages and two more link
 * blocks. Each link is an AdminBlockLink that checks the current user against an optional secured
 * task while the page is built. A link the user cannot use is not removed; it renders with a
 * "disabled" class and a "#" target. AdminBlock pairs a heading with its links, and ServiceStatus
 * and RecentErrors fetch their own data in their constructors. An AJAX method sets
 * BuildMasterConfig.Web.IgnoreServiceWarning to true and then redirects back to this page.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs;
using Privobex.Diagnostics;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    /// <summary>
    /// The page is served at "/administration" under the title "Administration Overview".
    /// </summary>
    [LicenseNotRequired]
    [CanonicalUrl("/administration")]
    [PageTitle("Administration Overview")]
    internal sealed class AdministrationOverviewPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Builds the URL through the shared generic provider, keyed on this page type.
        /// SetIgnoreServiceWarning uses it to send the browser back here.
        /// </summary>
        public static string BuildUrl() => Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<AdministrationOverviewPage>();

        /// <summary>
        /// Keeps the base resources and adds the side-by-side stylesheet. The "left", "right" and
        /// "right-half" classes in the control tree rely on that stylesheet for the two-column
        /// layout.
        /// </summary>
        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();
            // Without this stylesheet the column classes have no styles to pick up.
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
        }

        protected override void CreateChildControls()
        {
            // Builds the whole page in one expression. The outer "admin-overview" div holds a
            // "left" div with six AdminBlocks and a "right" div with ServiceStatus, RecentErrors
            // and two "right-half" blocks. A link given null as its task is never disabled, so
            // every user gets a live link to pages such as Release Calendars or Executions.
            // RecentErrors' Visible is set by the object initializer, which runs after its
            // constructor, so the log query still runs for users without
            // AdministrationManageSystem even though the block stays hidden.
            this.MainContent.Add(
                new Banner("Administration Overview"),
                new ContentContainer(
                    new Div(
                        new Div(
                        new AdminBlock(
                            "Security & Authentication",
                            new AdminBlockLink("Users & Tasks", Pages.Administration.Security.UsersPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Change User Directory (LDAP)", Pages.Administration.Security.UserDirectories.SelectUserDirectoryPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("Integrated Authentication", Pages.Administration.Security.ToggleIntegratedAuthenticationPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("API Keys & Access Logs", Pages.Administration.ApiKeys.ApiKeysOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Secure Credentials", Pages.Credentials.ListSecureCredentialsPage.BuildUrl(), BuildMasterSecuredTask.Credentials_View)),
                        new AdminBlock(
                            "Applications",
                            new AdminBlockLink("Application Groups", Pages.Administration.Applications.GroupsOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Deactivate or Purge Applications", Pages.Administration.Applications.PurgeApplicationPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageApplications, modal: true),
                            new AdminBlockLink("Backup Applications", Pages.Applications.BackupAllApplicationsPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("Restore Applications", Pages.Applications.RestoreApplicationPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true)
                            ),
                        new AdminBlock(
                            "Global & Shared Components",
                            new AdminBlockLink("Configuration Variables", Pages.Administration.Variables.SystemVariablesOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Project & Issue Tracker Sources", Pages.Issues.IssueSourcesOverviewPage.BuildUrl(), null),
                            new AdminBlockLink("Secure Resources", Pages.SecureResources.ListSecureResourcesPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Application Setup Templates", Pages.Administration.SetupTemplates.SetupTemplatesOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageApplications),
                            new AdminBlockLink("Release Calendars", Pages.Administration.Calendars.ManageCalendarsPage.BuildUrl(), null),
                            new AdminBlockLink("Script Assets", Pages.Scripts.ListScriptsPage.BuildUrl(), BuildMasterSecuredTask.Scripts_Manage),
                            new AdminBlockLink("Text Templates", Pages.TextTemplates.TextTemplatesOverviewPage.BuildUrl(), BuildMasterSecuredTask.Scripts_Manage),
                            new AdminBlockLink("Build Triggers & Scheduled Jobs", Pages.Administration.AutomaticBuildTriggers.AutomaticBuildTriggersOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem)
                        ),
                        new AdminBlock(
                            "Infrastructure",
                            new AdminBlockLink("Servers", Pages.Infrastructure.Servers.ServerOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageInfrastructure),
                            new AdminBlockLink("Roles", Pages.Administration.ServerRoles.ServerRolesOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageInfrastructure),
                            new AdminBlockLink("Environments", Pages.Infrastructure.Environments.EnvironmentOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageInfrastructure),
                            new AdminBlockLink("Import Configuration", Pages.Administration.Infrastructure.ImportInfrastructurePage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageInfrastructure, modal: true),
                            new AdminBlockLink("Export Configuration",Pages.Administration.Infrastructure.ExportInfrastructurePage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageInfrastructure, modal: true),
                            new AdminBlockLink("Automatic Sync Settings", Pages.Administration.Infrastructure.InfrastructureSyncSettingsPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageInfrastructure, modal: true)
                        ),
                        new AdminBlock(
                            "Storage & Backup",
                            new AdminBlockLink("BuildMaster-hosted Artifacts", Pages.Administration.Applications.ArtifactsOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationViewArtifacts),
                            new AdminBlockLink("Backup Applications", Pages.Applications.BackupAllApplicationsPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("Restore Applications", Pages.Applications.RestoreApplicationPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("Retention Policies", Pages.Administration.Retention.RetentionPoliciesOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Raft Repositories", Pages.Rafts.ListRaftsPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem)
                            ),
                        new AdminBlock(
                            "System",
                            new AdminBlockLink("License Key & Activation", Pages.Administration.Licensing.LicensingOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Extensions (Plug-ins)", Pages.Administration.Extensions.ExtensionsOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("Software Updates", UpdatesPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                            new AdminBlockLink("SMTP Settings", SmtpConfigurationPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("Proxy Settings", ProxyConfigurationPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem, modal: true),
                            new AdminBlockLink("Advanced Settings", AllSettingsPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem)
                        )
                        )
                        { Class = "left" },
                        new Div(
                            new ServiceStatus(),
                            new RecentErrors { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdministrationManageSystem) },
                            new Div(
                                new AdminBlock(
                                    "Additional Logs & Events",
                                    new AdminBlockLink("Executions", Pages.Administration.Executions.ExecutionsOverviewPage.BuildUrl(), null),
                                    new AdminBlockLink("Customer Experience & Improvement", Pages.Administration.ErrorLogs.CeipPage.BuildUrl(), null),
                                    new AdminBlockLink("Event Log", Pages.Administration.Events.EventsOverviewPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem),
                                    new AdminBlockLink("API Access Logs", Pages.Administration.ApiKeys.ApiKeyLogsPage.BuildUrl(), BuildMasterSecuredTask.AdministrationManageSystem)
                                )
                            )
                            { Class = "right-half" },
                            new Div(
                                new AdminBlock(
                                    "Reference Documentation",
                                    new AdminBlockLink("Operations", Pages.Reference.Operations.OperationsListingPage.BuildUrl(), null),
                                    new AdminBlockLink("Native API", ApiReferencePage.BuildUrl(), null),
                                    new AdminBlockLink("Functions", Pages.Reference.Functions.FunctionsListingPage.BuildUrl(), null)
                                )
                            )
                            { Class = "right-half" }
                        )
                        { Class = "right" }
                    )
                    { Class = "admin-overview" }
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {

        }

        /// <summary>
        /// The attribute limits the call to users who can perform AdministrationManageSystem, the
        /// same task that hides RecentErrors and the Manage Service button.
        /// </summary>
        [AjaxMethod, SecuredTaskRequired(BuildMasterSecuredTask.AdministrationManageSystem)]
        private static void SetIgnoreServiceWarning(HttpContext Context)
        {
            // This writes the global configuration value, so it applies to the whole web
            // application and not only to the calling user. No code here ever sets it back to
            // false.
            global::Privobex.BuildMaster.BuildMasterConfig.Web.IgnoreServiceWarning = true;
            // Sends the browser back to this overview, so the page is rebuilt after the flag
            // changes.
            Context.Response.Redirect(BuildUrl());
        }

        /// <summary>
        /// A list item that holds exactly one anchor. The disabled-or-live choice is made once, in
        /// the constructor, from the current user.
        /// </summary>
        private sealed class AdminBlockLink : Li
        {
            /// <summary>
            /// The modal flag picks a ModalHyperLink in place of a plain A. A null task skips the
            /// permission check entirely.
            /// </summary>
            public AdminBlockLink(string text, string href, BuildMasterSecuredTask? task, bool modal = false)
            {
                var a = modal ? new ModalHyperLink() : new A();
                a.InnerText = text;
                // A link is disabled only when a task is given and the user cannot perform it.
                // Example: task AdministrationManageInfrastructure for a user without that task
                // gives class "disabled" and href "#". The same link with task null keeps its real
                // href for any user.
                if (task != null && !WebUserContext.CanPerformTask(task.Value))
                {
                    a.Classes.Add("disabled");
                    // The real target is replaced, not just styled, so a disabled link does not
                    // lead to the page.
                    a.Href = "#";
                }
                else
                {
                    a.Href = href;
                }
                // The anchor is added only after its href is settled.
                this.Controls.Add(a);
            }
        }
        /// <summary>
        /// A div whose icon class depends only on whether the status equals Running.
        /// </summary>
        private sealed class ServiceStatusIcon : Div
        {
            public ServiceStatusIcon(ExtendedServiceStatus status)
            {
                this.Classes.Add("service-status-icon");
                // Any status other than Running, whatever its value, gets the "error" class.
                this.Classes.Add(status == ExtendedServiceStatus.Running ? "success" : "error");
            }
        }
        private sealed class ServiceStatus : Div
        {
            /// <summary>
            /// The status is read once, and that one value drives the icon, the H3 text and the
            /// message, so all three always agree.
            /// </summary>
            public ServiceStatus()
            {
                // The status comes from ServiceUtil at the moment the control is built and is not
                // refreshed afterwards.
                var status = ServiceUtil.GetStatus();

                // The H2 heading adds ServiceUtil.ServiceName in parentheses after "Service
                // Status".
                this.Class = "service-status";
                this.Controls.Add(
                    new H2("Service Status (" + ServiceUtil.ServiceName + ")"),
                    new Div(
                        new ServiceStatusIcon(status),
                        new ButtonLink(ServiceMonitorPage.BuildUrl(), "Manage Service")
                        {
                            Class = "button solid grey",
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdministrationManageSystem)
                        },
                        new H3(status.ToString()),
                        new Div(status == ExtendedServiceStatus.Running ? "Service appears to be OK" : "Service is not currently running")
                    )
                    {
                        // The "details" div holds the icon, the Manage Service button (shown only
                        // with AdministrationManageSystem), the status name and the message.
                        Class = "details"
                    }
                );
            }
        }
        /// <summary>
        /// A table of recent log messages with a link to the full error log. Each row has a level
        /// icon, the logged date and a truncated message that opens in a modal.
        /// </summary>
        private sealed class RecentErrors : Div
        {
            public RecentErrors()
            {
                // The "recent-errors" class is set before the content is added.
                this.Class = "recent-errors";

                // The query runs once, with Row_Count 20 and Message_Level 5 passed as given. The
                // result is used twice: for the rows, and for Any() to decide whether the
                // empty-state row shows.
                var recentMessages = DB.LogMessages_GetMessages(Row_Count: 20, Message_Level: 5);
                this.Controls.Add(
                    new H2("Diagnostic Center"),
                    new StyledTable(

                        recentMessages.Select(
                            l => new Tr(
                                new Td(GetLevelIcon((MessageLevel)l.Message_Level)),
                                new Td(WUtil.FormatUtcDateTime(l.Logged_Date, DateTimeFormat.DateAndTime)),
                                new Td(new ModalHyperLink(ViewErrorLogEntryPage.BuildUrl(l.LogMessage_Id), l.Message_Text.Length > 100 ? l.Message_Text.Substring(0, 97) + "..." : l.Message_Text))
                            )
                        ),

                        new Tr(new Td(new InfoBlock("There are no recent errors.") { BlockType = InfoBlockType.Information, Solid = false }) { Attributes = { { "colspan", "3" } } })
                        { Visible = !recentMessages.Any() }
                    ),
                    new ActionButtonContainer(
                        new ButtonLink(ErrorLogPage.BuildUrl(), "View Messages") { Classes = { "grey" } }
                    )
                );
            }

            /// <summary>
            /// Maps the stored level, cast to MessageLevel, to an icon span. Each of the four known
            /// levels gets its own icon class.
            /// </summary>
            private Span GetLevelIcon(MessageLevel m)
            {
                switch (m)
                {
                    case MessageLevel.Debug: return new Span { Class = "icon debug clean" };
                    case MessageLevel.Information: return new Span { Class = "icon info clean" };
                    case MessageLevel.Warning: return new Span { Class = "icon warning clean" };
                    case MessageLevel.Error: return new Span { Class = "icon error clean" };
                    // Any other value, such as an integer that matches none of the four cases,
                    // falls back to the "unknown" icon instead of throwing.
                    default: return new Span { Class = "icon unknown clean" };
                }
            }
        }
        /// <summary>
        /// A div with class "admin-block": an H2 heading followed by an unordered list of the given
        /// items.
        /// </summary>
        private sealed class AdminBlock : Div
        {
            /// <summary>
            /// With params, a block can take any number of links; passing none gives a heading over
            /// an empty list. The items keep the order in which they are passed.
            /// </summary>
            public AdminBlock(string heading, params Li[] content) : base(new H2(heading), new Ul(content))
            {
                this.Class = "admin-block";
            }
        }
    }
}
