/*
 * Builds the administration landing page as a two-column layout. The left column groups links to
 * administration pages by area, and the right column shows the background service status, the
 * latest logged messages and the latest events. CreateChildControls calls one private builder per
 * panel, and each builder returns an AdminLinkContainer that pairs a title with its content. Links
 * state the secured tasks they need through their Tasks arrays. The errors and events panels
 * instead check the Admin task directly. Building the controls queries the service status and the
 * database, so these lookups run each time the page creates its controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Events;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Infrastructure;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Retention;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ScriptAssets;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    /// <summary>
    /// The overview page is exempt from the license requirement, so it stays reachable when
    /// licensing would block other pages. "Licensing &amp; Activation" is linked from here.
    /// </summary>
    [LicenseNotRequired]
    [Tag("configuration")]
    [CanonicalUrl("/administration")]
    [PageTitle("Administration Overview")]
    internal sealed class AdminOverviewPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// This is the canonical address for the page. Other code uses it to link back here.
        /// </summary>
        public static string BuildUrl()
        {
            // Takes no parameters, so every caller gets the same address for this page.
            // SetIgnoreServiceWarning uses it as the target it redirects back to.
            return HttpArgumentProvider.BuildUrl<AdminOverviewPage>();
        }

        /// <summary>
        /// The whole control tree is built in one expression and added to MainContent. Every
        /// builder runs here, so the service status lookup and both database queries happen during
        /// control creation. For the RecentErrors panel, visibility is set inline from the Admin
        /// check, but its constructor still runs its query for every user.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The left column holds the link groups and the right column holds the live status,
            // errors and events panels. The order of the child calls here is the order the
            // sections appear on the page.
            this.MainContent.Add(
                new Banner(this.Title),
                new ContentContainer(
                    new Div(
                        new Div(
                            this.CreateUsersSecurityContainer(),
                            this.CreateExtensibilityContainer(),
                            this.CreateInfrastructureContainer(),
                            this.CreateGlobalComponents(),
                            this.CreateSystemSettingsContainer()
                        )
                        {
                            Class = "left"
                        },
                        new Div(
                            this.CreateBuildMasterServiceContainer(),
                            new RecentErrors { Visible = WebUserContext.CanPerformTask(SecuredTask.Admin) },
                            this.CreateRecentEventsContainer()
                        )
                        {
                            // The two column divs are siblings inside the wrapper. The empty div
                            // with class "clear" follows both of them, so it sits after the
                            // columns in the markup.
                            Class = "right"
                        },
                        new Div
                        {
                            Class = "clear"
                        }
                    )
                    {
                        // The wrapper class is the only class set on the outer div. The left,
                        // right and clear divs are its direct children, in that order.
                        Class = "admin-link-wrapper"
                    }
                )
            );
        }

        /// <summary>
        /// The body is empty, so validating privileges for this page does nothing and never throws.
        /// What a user sees is decided by the Tasks arrays and the Admin checks inside the
        /// individual builders.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }

        /// <summary>
        /// None of the six infrastructure links sets Tasks. The first three navigate to overview
        /// pages, and the last three open import, export and sync settings as modal links.
        /// </summary>
        private AdminLinkContainer CreateInfrastructureContainer()
        {
            string title = "Infrastructure";

            // Each Create* method returns one titled AdminLinkContainer whose content is a single
            // "links" div. Keeping that shape lets the left column render all groups alike.
            object[] content = new object[]
            {
                new Div(
                    new SecuredLink { Text = "Servers", NavigateUrl = ServerOverviewPage.BuildUrl() },
                    new SecuredLink { Text = "Server Roles", NavigateUrl = ServerRolesOverviewPage.BuildUrl() },
                    new SecuredLink { Text = "Environments", NavigateUrl = EnvironmentOverviewPage.BuildUrl() },
                    new SecuredModalHyperLink { InnerText = "Import Configuration", Href = ImportInfrastructurePage.BuildUrl() },
                    new SecuredModalHyperLink { InnerText = "Export Configuration", Href = ExportInfrastructurePage.BuildUrl() },
                    new SecuredModalHyperLink { InnerText = "Automatic Sync Settings", Href = InfrastructureSyncSettingsPage.BuildUrl() }
                )
                {
                    Class = "links"
                }
            };

            return new AdminLinkContainer(title, content);
        }
        /// <summary>
        /// Requirements differ per link in this group. Variables needs Admin, Artifacts needs
        /// ManageArtifacts and Script Assets needs ManageResources, while Resource Credentials and
        /// Executions set no Tasks at all.
        /// </summary>
        private AdminLinkContainer CreateGlobalComponents()
        {
            string title = "Global Components";

            object[] content = new object[]
            {
                new Div(
                    new SecuredLink { Text = "Variables", NavigateUrl = SystemVariablesOverviewPage.BuildUrl(), Tasks = new[] { SecuredTask.Admin } },
                    new SecuredLink { Text = "Resource Credentials", NavigateUrl = CredentialsOverviewPage.BuildUrl() },
                    new SecuredLink { Text = "Executions", NavigateUrl = ExecutionsOverviewPage.BuildUrl() },
                    new SecuredLink { Text = "Artifacts", NavigateUrl = ArtifactsOverviewPage.BuildUrl(), Tasks = new[] { SecuredTask.ManageArtifacts } },
                    new SecuredLink { Text = "Script Assets", NavigateUrl = ManageGlobalPowerShellScriptsPage.BuildUrl(), Tasks = new[] { SecuredTask.ManageResources }}
                )
                {
                    Class = "links"
                }
            };
            return new AdminLinkContainer(title, content);
        }
        /// <summary>
        /// All four links in this group require the Admin task. Two of them navigate to a page, and
        /// the directory and integrated-authentication links open as modals.
        /// </summary>
        private AdminLinkContainer CreateUsersSecurityContainer()
        {
            string title = "Security & Authentication";

            // Any user directory id greater than 1 sends "Manage Users & Tasks" to the tasks page
            // instead of the users page. The comparison is strict, so an id of 1 or less keeps the
            // users page.
            var isLdapUserDirectory = CoreExConfig.UserDirectoryId > 1;

            object[] content = new object[]
            {
                new Div(
                    new SecuredLink 
                    { 
                        Text = "Manage Users & Tasks", 
                        NavigateUrl = isLdapUserDirectory ? TasksPage.BuildUrl() : UsersPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    },
                    new SecuredModalHyperLink
                    { 
                        InnerText = "Change User Directory (LDAP)", 
                        Href = SelectUserDirectoryPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    },
                    new SecuredModalHyperLink
                    { 
                        InnerText = "Integrated Authentication", 
                        Href = ToggleIntegratedAuthenticationPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    },
                    new SecuredLink
                    {
                        Text = "API Keys & Access Logs",
                        NavigateUrl = ApiKeysOverviewPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    }
                )
                {
                    Class = "links"
                }
            };

            return new AdminLinkContainer(title, content);
        }
        /// <summary>
        /// All three extensibility links require Admin. The two provider links share
        /// ProviderOverviewPage and differ only in the ProviderTypes value passed to its BuildUrl.
        /// </summary>
        private AdminLinkContainer CreateExtensibilityContainer()
        {
            string title = "Extensibility";

            object[] content = new object[]
                {
                    new Div(
                        new SecuredLink { Text = "BuildMaster Extensions", NavigateUrl = ExtensionsOverviewPage.BuildUrl(), Tasks = new[] { SecuredTask.Admin } },
                        new SecuredLink { Text = "Source Control Providers", NavigateUrl = ProviderOverviewPage.BuildUrl(ProviderTypes.SourceControl), Tasks = new[] { SecuredTask.Admin } },
                        new SecuredLink { Text = "Issue/Bug Tracking Providers", NavigateUrl = ProviderOverviewPage.BuildUrl(ProviderTypes.IssueTracking), Tasks = new[] { SecuredTask.Admin } }
                    )
                    {
                        Class = "links"
                    }
                };
            return new AdminLinkContainer(title, content);
        }
        /// <summary>
        /// Six of the seven links require Admin. Delete Application is the exception and requires
        /// ManageApplications instead. It also sets RefreshOnClose, so the page reloads after that
        /// modal closes. SMTP Settings is the only link here that sets an explicit modal size of
        /// 800 by 600. Proxy Server Settings leaves the modal size at its defaults.
        /// </summary>
        private AdminLinkContainer CreateSystemSettingsContainer()
        {
            string title = "System";

            object[] content = new object[]
            {
                new Div(
                    new SecuredModalHyperLink
                    {
                        Tasks = new[] { SecuredTask.ManageApplications },
                        InnerText = "Delete Application",
                        Href = DeactivateApplicationPage.BuildUrl(),
                        RefreshOnClose = true
                    },
                    new SecuredLink
                    {
                        Text = "Application Groups",
                        NavigateUrl = GroupsOverviewPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    },
                    new SecuredLink
                    {
                        Text = "Licensing & Activation",
                        NavigateUrl = LicensingOverviewPage.BuildUrl(),
                        Tasks = new [] { SecuredTask.Admin }
                    },
                    new SecuredModalHyperLink
                    {
                        Tasks = new[] { SecuredTask.Admin },
                        InnerText = "SMTP Settings",
                        Href = SmtpConfigurationPage.BuildUrl(),
                        ModalWidth = 800,
                        ModalHeight = 600
                    },
                    new SecuredModalHyperLink
                    {
                        Tasks = new[] { SecuredTask.Admin },
                        InnerText = "Proxy Server Settings",
                        Href = ProxyConfigurationPage.BuildUrl(),
                    },
                    new SecuredLink
                    {
                        Text = "Retention Policies",
                        NavigateUrl = RetentionPoliciesOverviewPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    },
                    new SecuredLink
                    {
                        Text = "All Settings",
                        NavigateUrl = AdvancedConfigurationPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.Admin }
                    }
                )
                {
                    Class = "links"
                }
            };

            return new AdminLinkContainer(title, content);
        }
        /// <summary>
        /// This builds the recent-events panel: one row per event with its description, the user
        /// and a dated link to its details.
        /// </summary>
        private AdminLinkContainer CreateRecentEventsContainer()
        {
            // The loop below renders one row for each occurrence the query returns, whatever count
            // comes back for the arguments passed here.
            var events = DB.Events_GetEventOccurrences(null, 5, null);
            var table = new StyledTable();

            foreach (var e in events)
            {
                // Each row has two cells: the event description in bold followed by " by " and the
                // user name, then a dated modal link to that occurrence. ToLocalTime converts
                // using the web server's time zone. For example, an occurrence at 23:30 UTC shows
                // the next day's date on a server running at UTC+2. ToShortDateString then formats
                // that date with the current culture. The date link itself also lists Admin in its
                // Tasks.
                table.AddRow().AddCell(
                    new Element("strong", e.Event_Description),
                    new LiteralControl(" by " + e.User_Name)
                ).AddCell(
                    new SecuredModalHyperLink
                    {
                        Tasks = new[] { SecuredTask.Admin },
                        InnerText = e.Occurence_Date.ToLocalTime().ToShortDateString(),
                        Href = EventDetailsPage.BuildUrl(e.EventOccurence_Id)
                    }
                );
            }

            // Rows.Count is checked only after the loop, so this placeholder row appears only when
            // the query returned no events. Without it a non-empty container would show a bare,
            // empty table.
            if (table.Rows.Count == 0)
            {
                table.AddRow().AddCell("There are no recent events");
            }

            // The Show All Events button sets no visibility condition of its own. It is only
            // hidden along with the whole container when the Admin check below fails.
            var container = new AdminLinkContainer(
                    "Recent Events",
                    table,
                    new ActionButtonContainer(
                        new ButtonLink
                        {
                            InnerText = "Show All Events",
                            Href = EventsOverviewPage.BuildUrl()
                        }
                    )
                );

            // The events query and table are still built for every user. Only visibility depends
            // on the Admin task, so non-admins never see the panel but still pay for the lookup.
            container.Visible = WebUserContext.CanPerformTask(SecuredTask.Admin);

            return container;
        }
        /// <summary>
        /// This builds the service-status panel: an icon, the status name, a short message and, for
        /// admins, a link to service management.
        /// </summary>
        private AdminLinkContainer CreateBuildMasterServiceContainer()
        {
            // This div holds the service actions and is placed between the status icon and the
            // status heading.
            var serviceActions = new Div
            {
                Class = "service-links"
            };

            // The status is read once and reused for the icon, the heading and the message text,
            // so all three always agree within a single render.
            var serviceStatus = ServiceUtil.GetStatus();

            // The Manage Service button is created for every user, but it is visible only to users
            // who can perform the Admin task. The status panel around it stays visible to
            // everyone.
            serviceActions.Controls.Add(
                new ButtonLink
                {
                    InnerText = "Manage Service",
                    Href = ServiceMonitorPage.BuildUrl(),
                    Visible = WebUserContext.CanPerformTask(SecuredTask.Admin)
                }
            );

            // Only the Running value counts as healthy. Any other status gets the red icon and the
            // "not currently running" text, while the heading shows the enum name through
            // ToString. For example, a Stopped status renders the red icon, the heading "Stopped"
            // and the not-running message.
            return new AdminLinkContainer(
                "BuildMaster Service Status",
                new Div(
                    new Img
                    {
                        Src = serviceStatus == ExtendedServiceStatus.Running ? "/resources/PrivobexLibWeb/styles/Icons2/green-check.svg" : "/resources/PrivobexLibWeb/styles/Icons2/red-exclamation.svg"
                    },
                    serviceActions,
                    new H3(serviceStatus.ToString()),
                    new Div(serviceStatus == ExtendedServiceStatus.Running ? "Service appears to be OK" : "Service is not currently running")
                )
                {
                    Class = "service-status"
                }
            );
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped entirely when the
        /// DEBUG symbol is not defined. When it runs, it appends an "Ignore" link that points at a
        /// dynamic handler URL for SetIgnoreServiceWarning, followed by a " ☢ " marker. The link is
        /// visible only when all three conditions hold: the warning has not been ignored yet, the
        /// status is not Running and the user has the Admin task. Once the ignore flag is set, both
        /// the link and the marker disappear.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AddIgnoreLink(Privobex.Web.Controls.SimpleHtml.Div container, ExtendedServiceStatus status)
        {
            container.Controls.Add(
                new A("Ignore")
                {
                    Href = DynamicHttpHandling.GetProcessRequestDelegateUrl(SetIgnoreServiceWarning),
                    Visible = !WebConfig.IgnoreServiceWarning && status != ExtendedServiceStatus.Running && WebUserContext.CanPerformTask(SecuredTask.Admin)
                },
                new LiteralControl(WebConfig.IgnoreServiceWarning ? string.Empty : " ☢ ")
            );
        }

        /// <summary>
        /// The handler is marked as an Ajax method and requires the Admin task. It sets the ignore
        /// flag before calling Redirect, because Response.Redirect with a single argument ends the
        /// response. Any code placed after the redirect would not run.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(SecuredTask.Admin)]
        private static void SetIgnoreServiceWarning(HttpContext context)
        {
            WebConfig.IgnoreServiceWarning = true;
            context.Response.Redirect(BuildUrl());
        }

        /// <summary>
        /// A self-contained panel that lists the latest logged messages, with one row per message:
        /// level icon, logged date and a link to the entry.
        /// </summary>
        private sealed class RecentErrors : Div
        {
            /// <summary>
            /// The panel is a Div subclass that fills itself entirely in its constructor. It takes
            /// no arguments and depends only on the database query and the static page URLs.
            /// </summary>
            public RecentErrors()
            {
                // The class is set before the children are added, so the heading and table always
                // render inside a div carrying "recent-errors".
                this.Class = "recent-errors";

                // The five recent messages are fetched in the constructor, so the database is
                // queried when the control is created, not when it renders.
                var errors = DB.LogMessages_GetMessages(5, 20, null, null, null, null, null, null, null);

                // The table gets one row per logged message from the query, plus a trailing
                // empty-state row. That row spans all three columns and is visible only when the
                // query returned nothing. Message text longer than 100 characters is cut to its
                // first 97 characters plus "...", so the shown text never exceeds 100. For
                // example, a 150-character message becomes 97 characters plus the ellipsis, which
                // is exactly 100. Text of 100 characters or fewer is shown whole. The date cell
                // goes through WUtil.FormatUtcDateTime with the short date-time format. The
                // heading links to the full error log page.
                this.Controls.AddRange(
                    new H2(new A(ErrorLogPage.BuildUrl(), "Recent Errors")),
                    new StyledTable(
                        from l in errors
                        select new Tr(
                            new Td(this.GetLevelIcon((MessageLevel)l.Message_Level)),
                            new Td(WUtil.FormatUtcDateTime(l.Logged_Date, DateTimeFormat.ShortDateTime)),
                            new Td(new ModalHyperLink(ViewErrorLogEntryPage.BuildUrl(l.LogMessage_Id), l.Message_Text.Length > 100 ? (l.Message_Text.Substring(0, 97) + "...") : l.Message_Text))
                        ),
                        new Tr(new Td(new InfoBlock("There are no recent errors.") { BlockType = InfoBlockType.Success, Solid = false }) { Attributes = { { "colspan", "3" } } }) { Visible = !errors.Any() }
                    )
                );
            }

            /// <summary>
            /// Each of the four named levels maps to an "icon" span with its own level class, and
            /// every result also carries the "clean" class. The raw level value is cast to
            /// MessageLevel by the caller before it reaches this switch.
            /// </summary>
            private Span GetLevelIcon(MessageLevel m)
            {
                switch (m)
                {
                    case MessageLevel.Debug:
                        return new Span { Class = "icon debug clean" };
                    case MessageLevel.Information:
                        return new Span { Class = "icon info clean" };
                    case MessageLevel.Warning:
                        return new Span { Class = "icon warning clean" };
                    case MessageLevel.Error:
                        return new Span { Class = "icon error clean" };
                    // Any level outside the four named ones, including values added later, gets
                    // the generic unknown icon instead of throwing.
                    default:
                        return new Span { Class = "icon unknown clean" };
                }
            }
        }
    }
}
