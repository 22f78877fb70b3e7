/*
 * Renders a bar that polls the server every ten seconds and shows at most one notification, chosen
 * by a fixed priority. WriteHtml emits an empty wrapper and a jQuery script that loads the
 * GetNotifications Ajax response into it. GetNotificationAsync runs an ordered series of checks
 * over system health, service status, extensions, license state and an alerts XML document from
 * the database, returning the first match. Each match is wrapped in a private Notification div
 * whose CSS class carries its NotificationType.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Extensibility.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users;
using Privobex.Extensibility;
using Privobex.Extensibility.UserDirectories;
using Privobex.Messaging;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.WebApplication.Controls
{
    /// <summary>
    /// Represents the notification bar.
    /// </summary>
    public sealed class NotificationBar : ISimpleControl
    {
        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.Write("<div id=\"notification-bar-wrapper\"></div>");
            writer.Write("<script type=\"text/javascript\">$(function(){");
            writer.Write("var fn = function(){");

            // The " #notifications" suffix makes jQuery's load insert only that element from the
            // response, so an empty response clears the bar.
            string url = Ajax.GetUrl(GetNotifications) + " #notifications";
            // Scheduling the next poll in the completion callback waits ten seconds after each
            // response, so requests never overlap.
            string cb = "function(){ setTimeout(fn, 10000);}";
            writer.Write($"$('#notification-bar-wrapper').load('{url}', [], {cb});");
            writer.Write("}; fn();");
            writer.Write("});</script>");
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        [Privobex.Licensing.LicenseNotRequired]
        private static async Task GetNotifications(HttpContext context)
        {
            Notification notification = await GetNotificationAsync();

            // With no notification nothing is written, which leaves the wrapper empty on the
            // client.
            if (notification != null)
            {
                new Div(notification) { ID = "notifications" }.WriteHtml(new Privobex.Web.SlimHtmlTextWriter(context.Response.Output));
            }
        }

        [AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ConfigurationAdmin)]
        private static void UnincluseService()
        {
            // Sets the web config flag named IgnoreServiceWarning; the stopped-service check below
            // reads an attribute of the same name from the alerts XML.
            Web.WebApplication.WebConfig.IgnoreServiceWarning = true;
        }
        [AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ConfigurationAdmin)]
        private static void SkipThisVersionUpdates(string version)
        {
        }

        /// <summary>
        /// Checks run in priority order and the first match wins: database connection, license
        /// error, stopped service, deprecated extensions, extension load errors, license expiry or
        /// activation, extension updates, error log, product updates, servers in error, manual
        /// tasks, then running executions. Returns null when no user context is available or
        /// nothing applies.
        /// </summary>
        private static async Task<Notification> GetNotificationAsync()
        {
            if (!WebUserContext.IsAvailable)
                return null;

            // Both tasks start before the synchronous checks, so the alerts query and extension
            // initialization run meanwhile; each is awaited only when its result is first needed.
            var serviceTask = GetAlertsAsync();

            var extensionsTask = ExtensionsManager.WaitForInitializationAsync();

            if (!string.IsNullOrWhiteSpace(Web.WebApplication.ServiceUtil.DatabaseConnectionErrorMessage))
            {
                // Asking the service to recheck the connection is best-effort; a failure here must
                // not stop the error notification from being returned.
                try
                {
                    Web.WebApplication.ServiceUtil.Messenger.SendMessage(new Messaging.RecheckDatabaseConnectionMessage());
                }
                catch
                {
                }

                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(ServiceMonitorPage.BuildUrl(), "Severe Error: The BuildMaster service cannot communicate with the database."))
                    );
            }

            if (WUtil.SystemHealth.LicenseError)
            {
                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(LicensingOverviewPage.BuildUrl(), "Severe Error: There is a problem with a license key."))
                );
            }

            var user = WebUserContext.UserInfo;
            var serviceStatus = Web.WebApplication.ServiceUtil.GetStatus();

            var alerts = await serviceTask;
            // Casting the attribute to bool? yields null when it is missing, so only an explicit
            // true suppresses the stopped-service warning.
            if ((bool?)alerts.Attribute("IgnoreServiceWarning") != true && serviceStatus == Web.WebApplication.ExtendedServiceStatus.Stopped)
            {
                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(ServiceMonitorPage.BuildUrl(), "Severe Error: The BuildMaster Service is not running."))
                );
            }

            await extensionsTask;
            // An extension counts when it failed to load and any of its load exceptions is a
            // DeprecatedExtensionException; a null exception list is treated as empty.
            if (ExtensionsManager.GetExtensions().Any(e => !e.LoadResult.Loaded && (e.LoadResult.LoadExceptions ?? Enumerable.Empty<Exception>()).OfType<DeprecatedExtensionException>().Any()))
            {
                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(ExtensionsOverviewPage.BuildUrl(), "Severe Error: At least one extension is deprecated and must be updated."))
                 );
            }

            if (WUtil.SystemHealth.ExtensionsLoadError)
            {
                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(ExtensionsOverviewPage.BuildUrl(), "Severe Error: Extensions could not be loaded."))
                );
            }

            // Example: 1 day left gives "expire in 1 day", 3 gives "3 days"; the activation branch
            // needs 1 to 7 days, so 0 or negative counts show nothing there.
            if (!WUtil.SystemHealth.LicenseError && WUtil.SystemHealth.DaysRemainingUntilLicenseExpires <= 7)
            {
                return new Notification(
                    NotificationType.warning,
                    InfoBlock.Warning(new A(LicensingOverviewPage.BuildUrl(), $"Warning: Your license key will expire in {WUtil.SystemHealth.DaysRemainingUntilLicenseExpires} day{(WUtil.SystemHealth.DaysRemainingUntilLicenseExpires == 1 ? "" : "s")}."))
                );
            }
            else if (WUtil.SystemHealth.ActivationError && WUtil.SystemHealth.DaysRemainingUntilActivationRequired > 0 && WUtil.SystemHealth.DaysRemainingUntilActivationRequired <= 7)
            {
                return new Notification(
                    NotificationType.warning,
                    InfoBlock.Warning(new A(LicensingOverviewPage.BuildUrl(), $"Warning: Your license key must be activated within {WUtil.SystemHealth.DaysRemainingUntilActivationRequired} day{(WUtil.SystemHealth.DaysRemainingUntilActivationRequired == 1 ? "" : "s")}."))
                );
            }

            // Update notices appear only to users allowed to administer extensions; others fall
            // through to the later checks.
            if ((bool?)alerts.Attribute("ExtUpdateReminder") == true)
            {
                if (WebUserContext.CanPerformTask(SecuredTask.ExtensionsAdmin))
                {
                    return new Notification(
                        NotificationType.update,
                        InfoBlock.Success(new A(ExtensionsOverviewPage.BuildUrl(), "There are extension updates available for download."))
                    );
                }
            }

            if ((bool?)alerts.Attribute("ErrorsInLog") == true)
            {
                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(ErrorLogPage.BuildUrl(), "Errors were reported in the error log."))
                );
            }

            if ((bool?)alerts.Attribute("BmUpdateReminder") == true)
            {
                if (WebUserContext.CanPerformTask(SecuredTask.ConfigurationAdmin))
                {
                    return new Notification(
                        NotificationType.update,
                        InfoBlock.Success(new A(UpdatesPage.BuildUrl(null), "There is a newer version of BuildMaster available for download."))
                    );
                }
            }

            // Clamping the total to at least 1 avoids dividing by zero. Example: 3 of 5 servers
            // gives 0.6 and a notification, while 2 of 4 gives exactly 0.5 and none.
            int errorServerCount = AH.ParseInt(alerts.Attribute("ServersInErrorStatus").Value) ?? 0;
            int totalServerCount = Math.Max((AH.ParseInt(alerts.Attribute("TotalServers").Value) ?? 0), 1);

            if ((decimal)errorServerCount / (decimal)totalServerCount > 0.5m)
            {
                return new Notification(
                    NotificationType.error,
                    InfoBlock.Error(new A(ServiceMonitorPage.BuildUrl(), "More than half of the servers are in an error state, consider restarting the BuildMaster service."))
                );
            }

            // Each manual action's assignee name is looked up first as a user, then as a group;
            // the cast gives both lookups a common type for ??. The notice appears if
            // IsCurrentUser holds for any assignee.
            if (alerts.Descendants("ManualAction").Select(m => ((IUserDirectoryPrincipal)WebSecurity.GetUser((string)m.Attribute("AssignedTo_Principal_Name")) ?? WebSecurity.GetGroup((string)m.Attribute("AssignedTo_Principal_Name")))).Where(p => p.IsCurrentUser()).Any())
            {
                return new Notification(
                    NotificationType.task,
                    InfoBlock.Pending(new A(OpenTasksPage.BuildUrl(), "A manual task requires your attention."))
                );
            }

            // Only executions whose application and environment the user may view are counted;
            // EnvironmentId is read as nullable since the attribute may be absent.
            var exec = alerts.Descendants("Execution").Select(e => new
            {
                ExecutionId = (int)e.Attribute("ExecutionId"),
                ApplicationId = (int)e.Attribute("ApplicationId"),
                EnvironmentId = (int?)e.Attribute("EnvironmentId")
            }).Where(
                e => WebUserContext.CanPerformTask(
                    SecuredTask.ExecutionView,
                    applicationId: e.ApplicationId,
                    environmentId: e.EnvironmentId
                )
            ).ToList();

            if (exec.Count > 0)
            {
                string url;
                // A single execution links straight to its page; several link to the overview
                // page.
                if (exec.Count == 1)
                    url = ExecutionInProgressPage.BuildUrl(exec[0].ExecutionId);
                else
                    url = BuildMasterOverviewPage.BuildUrl();

                return new Notification(
                    NotificationType.execution,
                    InfoBlock.Executing(new A(url, "Execution in progress..."))
                );
            }

            return null;
        }

        private static async Task<XElement> GetAlertsAsync()
        {
            // The procedure returns XML text whose root element carries the alert attributes and
            // the ManualAction and Execution descendants read above.
            var xml = await new DB.Context(false).BuildMaster_GetAlertsAsync(null);
            return XDocument.Parse(xml).Root;
        }

        /// <summary>
        /// Div that wraps its content in an outer container whose class list includes the
        /// NotificationType name, for example "content-container notification-bar error".
        /// </summary>
        private sealed class Notification : Div
        {
            public NotificationType Type { get; set; }

            public Notification(NotificationType type, object content)
                : base(content)
            {
                this.Type = type;
            }
            public Notification(NotificationType type, params object[] content)
                : base(content)
            {
                this.Type = type;
            }

            protected override void Initialize()
            {
                this.Classes.Add("content");
                base.Initialize();
            }
            public override void WriteHtml(SlimHtmlTextWriter writer)
            {
                writer.WriteLine($"<div class=\"content-container notification-bar {this.Type}\">");
                base.WriteHtml(writer);
                writer.WriteLine("</div>");
            }
        }
        /// <summary>
        /// Member names are written verbatim into the container's CSS class, so renaming one
        /// changes the class sent to the page.
        /// </summary>
        private enum NotificationType
        {
            error,
            warning,
            update,
            status,
            task,
            execution
        }
    }
}
