/*
 * Renders an administration page for watching and controlling the background service. It first
 * subscribes to the service's log stream, then passes a client-side entry point a set of endpoint
 * URLs: one for polling status, and others for starting, stopping and restarting the service. The
 * status endpoint is polled with the subscription's session id in its query string. Each executer
 * row it returns carries its own run-now URL back to RunExecuter. Every endpoint repeats the
 * page's security attribute, so calling one directly needs the same permission as opening the
 * page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [PageTitle("Service Status")]
    [CanonicalUrl("/administration/service-status")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
    internal sealed class ServiceMonitorPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ServiceMonitorPage>();
        }

        protected override void CreateChildControls()
        {
            ServiceUtil.GetStatus();
            // The returned id names this page view's log subscription. GetServiceStatus parses it
            // back with Guid.Parse, so the value put in the URL must stay in Guid text form.
            var sessionId = ServiceUtil.SubscribeToServiceLogs();

            // Rendered empty, with only its class set; nothing in this method adds content to it.
            var outputTable = new Div { Class = "live-output" };

            // The link below restarts the web application and then sends the browser back to this
            // page through RedirectToOnClose. The output table wraps the empty div created above.
            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Service Status" }
                },
                new Privobex.Web.Controls.Layout.ContentContainer(
                    new KnockoutContainer(this)
                    {
                        EntryPoint = "BmServiceMonitorPage",
                        InputArguments = new
                        {
                            statusUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<string, object>(GetServiceStatus)) + "?sessionId=" + Uri.EscapeDataString(sessionId.ToString()),
                            startUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(StartService),
                            stopUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(StopService),
                            restartUrl = Ajax.GetUrl(RestartService),
                            serviceName = ServiceUtil.ServiceName
                        }
                    },
                    new P(
                        "To restart the web application, ",
                        new ActionHyperLink(ActionHandlerDirective.Create(RestartWebApp), "click here")
                        {
                            RedirectToOnClose = BuildUrl()
                        },
                        "."
                    ),
                    new TitledContainer(
                        "Service Output",
                        new StyledTable(
                            new StyledTableRow(outputTable)
                        )
                    )
                )
            );
        }
        
        /// <summary>
        /// Unloading the ASP.NET application domain makes the web application start again on the
        /// next request, and all in-memory state of the current domain is lost.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
        private static void RestartWebApp()
        {
            System.Web.HttpRuntime.UnloadAppDomain();
        }
        /// <summary>
        /// Builds the snapshot the page polls for. The sessionId argument comes from the statusUrl
        /// query string built in CreateChildControls. An id that is not a valid Guid makes
        /// Guid.Parse throw before any status is read.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
        private static object GetServiceStatus(string sessionId)
        {
            // A null result is replaced by an empty array below, so LogMessages is always a
            // sequence.
            var messages = ServiceUtil.GetServiceLogMessages(Guid.Parse(sessionId));
            var status = ServiceUtil.GetStatus();
            var connectionError = ServiceUtil.DatabaseConnectionErrorMessage;

            // CanStart and CanStop combine the current state with ServiceUtil's flags, so a
            // Running service never offers Start and a Stopped one never offers Stop; any other
            // status offers neither. "never" is used whenever the formatter returns null. Each
            // runNowUrl carries the escaped executer name as the name argument. Log levels other
            // than the four listed map to an empty string.
            return new
            {
                ServiceStatus = status.ToString(),
                ServiceError = connectionError,
                CanStart = status == ExtendedServiceStatus.Stopped && ServiceUtil.CanStart,
                CanStop = status == ExtendedServiceStatus.Running && ServiceUtil.CanStop,
                ExecuterStatus = ServiceUtil.GetExecuterStatus()
                   .Select(
                       e => new
                       {
                           name = e.TaskRunnerName,
                           lastRun = WUtil.FormatUtcDateTime(e.LastRunTime?.UtcDateTime) ?? "never",
                           nextRun = WUtil.FormatUtcDateTime(e.NextRunTime?.UtcDateTime) ?? "never",
                           runNowUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(RunExecuter) + "?name=" + Uri.EscapeDataString(e.TaskRunnerName),
                           subtaskStatus = e.Subtasks
                               .Select(
                                   t => new
                                   {
                                       id = t.Id,
                                       startTime = WUtil.FormatUtcDateTime(t.StartTime.UtcDateTime),
                                       elapsedTime = GetTimeSpanText(DateTime.UtcNow - t.StartTime),
                                       description = t.Description
                                   }
                               )
                       }
                   ),
                LogMessages = (messages ?? new ServiceLogMessage[0])
                    .Select(
                        m => new
                        {
                            LogLevel = AH.Switch<MessageLevel, string>(m.Level)
                                .Case(MessageLevel.Debug, "debug")
                                .Case(MessageLevel.Information, "info")
                                .Case(MessageLevel.Warning, "warning")
                                .Case(MessageLevel.Error, "error")
                                .Default(string.Empty)
                                .End(),
                            ExceptionText = m.Message
                        }
                    )
            };
        }
        
        /// <summary>
        /// Invoked through the URL handed to the page as startUrl; the context argument is not
        /// used.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
        private static void StartService(System.Web.HttpContext context)
        {
            ServiceUtil.Start();
        }
        
        /// <summary>
        /// Invoked through stopUrl; like StartService, it ignores the context.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
        private static void StopService(System.Web.HttpContext context)
        {
            ServiceUtil.Stop();
        }
        /// <summary>
        /// Reached through restartUrl, which is built with Ajax.GetUrl rather than the delegate URL
        /// used for start and stop.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
        private static void RestartService(System.Web.HttpContext context)
        {
            ServiceUtil.RestartService();
        }
        
        [AjaxMethod]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
        private static void RunExecuter(System.Web.HttpContext context)
        {
            // The executer name is the name argument that GetServiceStatus appended to each
            // runNowUrl.
            ServiceUtil.RunExecuter(context.Request.QueryString["name"]);
        }
        
        /// <summary>
        /// Formats a duration as whole minutes plus seconds to two decimals. For example, 125.5 s
        /// gives Math.Floor(125.5 / 60) = 2 and 125.5 % 60 = 5.5, so the result is "2min 5.50s".
        /// </summary>
        private static string GetTimeSpanText(TimeSpan timeSpan)
        {
            // Taking TotalMilliseconds keeps fractions of a second in the seconds part.
            var totalSeconds = timeSpan.TotalMilliseconds / 1000;
            return string.Format("{0:0}min {1:0.00}s", Math.Floor(totalSeconds / 60), (totalSeconds % 60));
        }
    }
}
