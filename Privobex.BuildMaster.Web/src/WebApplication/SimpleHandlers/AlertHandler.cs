/*
 * Builds the JSON alert for the web UI by checking an ordered list of conditions and returning the
 * first one that applies, or null when none do. ProcessRequest sets the content type and writes
 * GetAlert's result only when a web user context is available. GetAlert checks service-wide
 * problems first (database connection, license, stopped service, extensions), then flags in the
 * alert XML read from the database, and finally manual tasks and running executions the current
 * user can act on. Each alert is an anonymous object with type, message and group, where group is
 * a page URL.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users;
using Privobex.Extensibility;
using Privobex.Extensibility.UserDirectories;
using static Privobex.PrivobexLib.Util;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing;
using Privobex.Licensing;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    /// <summary>
    /// Determines whether the user is logged in and returns an appropriate alert message.
    /// </summary>
    [CanonicalUrl("/alerts")]
    [LicenseNotRequired]
    internal sealed class AlertHandler : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.</returns>
        public bool IsReusable => true;

        /// <summary>
        /// Enables processing of HTTP Web requests by a custom HttpHandler that implements the <see cref="T:System.Web.IHttpHandler"/> interface.
        /// </summary>
        /// <param name="context">An <see cref="T:System.Web.HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        public void ProcessRequest(HttpContext context)
        {
            // The content type is set before the availability check, so a request without a user
            // context still gets a JSON content type but no body.
            context.Response.ContentType = "application/json";
            if (!Privobex.BuildMaster.Web.Security.WebUserContext.IsAvailable)
                return;
            JavaScript.WriteJson(context.Response.Output, GetAlert(context));
        }

        #endregion

        /// <summary>
        /// Gets the alert for the currently logged in user.
        /// </summary>
        /// <param name="context">The context.</param>
        private static object GetAlert(HttpContext context)
        {
            // A connection error ends the checks here, ahead of the later steps that read the
            // alert XML from the database.
            if (!string.IsNullOrWhiteSpace(ServiceUtil.DatabaseConnectionErrorMessage))
            {
                // Any exception from sending the recheck message is swallowed so the database
                // alert is still returned.
                try
                {
                    ServiceUtil.Messenger.SendMessage(new RecheckDatabaseConnectionMessage());
                }
                catch
                {
                }

                return new
                {
                    type = "error",
                    message = "Severe Error: The BuildMaster service cannot communicate with the database.",
                    group = ServiceMonitorPage.BuildUrl()
                };
            }

            // A license error is reported before any database read, so it also shows when the
            // alert XML would not be consulted.
            if (WUtil.SystemHealth.LicenseError)
                return new
                {
                    type = "error",
                    message = "Severe Error: There is a problem with a license key.",
                    group = LicensingOverviewPage.BuildUrl()
                };

            var userInfo = WebUserContext.UserInfo;
            // Casting a missing attribute to bool? yields null, so an absent flag below is treated
            // the same as false.
            var xml = XDocument.Parse(DB.BuildMaster_GetAlerts()).Root;

            var status = ServiceUtil.GetStatus();
            var ignoreServiceWarning = (bool?)xml.Attribute("IgnoreServiceWarning");
            // The stopped-service error is hidden only when IgnoreServiceWarning is exactly true;
            // a false or missing attribute still shows it.
            if (ignoreServiceWarning != true)
            {
                if (status == ExtendedServiceStatus.Stopped)
                    return new
                    {
                        type = "error",
                        message = "Severe Error: The BuildMaster Service is not running.",
                        group = ServiceMonitorPage.BuildUrl()
                    };
            }
            // A null LoadExceptions is replaced with an empty sequence, so an unloaded extension
            // without exceptions does not count as deprecated. This runs before the general
            // load-error check so the deprecated case gets its own message.
            if(ExtensionsManager.GetExtensions().Any(
                e => !e.LoadResult.Loaded && (e.LoadResult.LoadExceptions ?? Enumerable.Empty<Exception>()).OfType<DeprecatedExtensionException>().Any()))
            {               
                return new
                {
                    type = "error",
                    message = "Severe Error: At least one extension is deprecated and must be updated.",
                    group = ExtensionsOverviewPage.BuildUrl()
                };
            }
            if (WUtil.SystemHealth.ExtensionsLoadError)
            {
                return new
                {
                    type = "error",
                    message = "Severe Error: Extensions could not be loaded.",
                    group = ExtensionsOverviewPage.BuildUrl()
                };
            }

            if (!WUtil.SystemHealth.LicenseError)
            {
                // Any value of 7 or less triggers the warning, including 0; the suffix gives "1
                // day" for 1 and "5 days" for 5.
                if (WUtil.SystemHealth.DaysRemainingUntilLicenseExpires <= 7)
                    return new
                    {
                        type = "warning",
                        message = $"Warning: Your license key will expire in {WUtil.SystemHealth.DaysRemainingUntilLicenseExpires} day{(WUtil.SystemHealth.DaysRemainingUntilLicenseExpires == 1 ? "" : "s")}.",
                        group = LicensingOverviewPage.BuildUrl()
                    };
                // Unlike expiry, activation warns only for 1 to 7 days, so 0 or fewer days gives
                // no warning here.
                if (WUtil.SystemHealth.ActivationError && WUtil.SystemHealth.DaysRemainingUntilActivationRequired > 0 && WUtil.SystemHealth.DaysRemainingUntilActivationRequired <= 7)
                    return new
                    {
                        type = "warning",
                        message = $"Warning: Your license key must be activated within {WUtil.SystemHealth.DaysRemainingUntilActivationRequired} day{(WUtil.SystemHealth.DaysRemainingUntilActivationRequired != 1 ? "s" : "")}.",
                        group = LicensingOverviewPage.BuildUrl()
                    };
            }

            // Only users allowed to administer global settings see this; for others the check
            // falls through to the later alerts.
            if ((bool?)xml.Attribute("ExtUpdateReminder") == true)
                if (WebUserContext.CanPerformTask(SecuredTask.Administrate_GlobalSettings))
                {
                    return new
                    {
                        type = "update",
                        message = "There are extension updates available for download.",
                        group = ExtensionsOverviewPage.BuildUrl()
                    };
                }
            // The error-log alert has no permission check and is shown to every user.
            if ((bool?)xml.Attribute("ErrorsInLog") == true)
                return new
                {
                    type = "error",
                    message = "Errors were reported in the error log.",
                    group = ErrorLogPage.BuildUrl()
                };

            if ((bool?)xml.Attribute("BmUpdateReminder") == true)
                if (WebUserContext.CanPerformTask(SecuredTask.Administrate_GlobalSettings))
                {
                    return new
                    {
                        type = "update",
                        message = "There is a newer version of BuildMaster available for download.",
                        group = UpdatesPage.BuildUrl()
                    };
                }

            // A null result counts as 0 errored servers.
            int opCount = AH.ParseInt(xml.Attribute("ServersInErrorStatus").Value) ?? 0;
            // The total is kept at least 1 so the division below never divides by zero; with 0
            // total servers and 1 errored, the ratio is 1 and the alert fires.
            int totalCount = Math.Max(AH.ParseInt(xml.Attribute("TotalServers").Value) ?? 0, 1);
            // The decimal cast avoids integer division, and the test is strictly above half: 3 of
            // 6 gives 0.5 and no alert, 4 of 6 gives about 0.67 and an alert.
            if (((decimal)opCount / totalCount) > 0.5m)
            {
                return new
                {
                    type = "error",
                    message = "More than half of the servers are in an error state, consider restarting the BuildMaster service.",
                    group = ServiceMonitorPage.BuildUrl()
                };
            }

            // Principal names that the current user directory cannot resolve come back null and
            // are dropped. The query is lazy and is only evaluated by Any below, which stops at
            // the first match.
            var manuActionMessages =
                from m in xml.Descendants("ManualAction")
                let p = WebUserContext.CurrentUserDirectory.TryGetPrincipal((string)m.Attribute("AssignedTo_Principal_Name"))
                where p != null
                select p;

            // The alert appears only when a resolved principal is the current user; tasks assigned
            // to other principals are ignored.
            if (manuActionMessages.Any(p => p.IsCurrentUser()))
            {
                return new
                {
                    type = "task",
                    message = "A manual task requires your attention.",
                    group = OpenTasksPage.BuildUrl()
                };
            }


            // ExecutionId and ApplicationId are cast to int and must be present, while
            // EnvironmentId may be missing and becomes null. Only executions where the user may
            // manage deployments for that application and environment are kept.
            var executions = xml.Descendants("Execution").Select(
                e => new
                {
                    ExecutionId = (int)e.Attribute("ExecutionId"),
                    ApplicationId = (int)e.Attribute("ApplicationId"),
                    EnvironmentId = (int?)e.Attribute("EnvironmentId")
                }).Where(e => WebUserContext.CanPerformTask(SecuredTask.Releases_ManageDeployment, null, e.ApplicationId, e.EnvironmentId)).ToList();

            if (executions.Count > 0)
            {
                // One visible execution links straight to its progress page, while two or more
                // link to the overview page.
                return new
                {
                    type = "execution",
                    message = "Execution in progress...",
                    group = executions.Count == 1 ? ExecutionInProgressPage.BuildUrl(executions[0].ExecutionId) : BuildMasterOverviewPage.BuildUrl()
                };
            }

            // Null means no condition applied.
            return null;
        }
    }
}
