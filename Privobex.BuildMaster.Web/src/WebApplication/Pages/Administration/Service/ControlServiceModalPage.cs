/*
 * Shows a modal administration page with the configured Windows service's name and live status,
 * Start and Stop buttons, and a button that restarts the web application. CreateChildControls
 * builds the whole page. An embedded script resource receives handlers for StartService,
 * StopService and RefreshServiceStatus, which the buttons' client-side calls and the status block
 * use without a postback. RefreshServiceStatus writes a hidden sc-status input holding the raw
 * status name, then an icon and the status text. The Close/Back button follows RedirectUrl only
 * when it resolves to the same host over http or https; otherwise it closes the modal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using PageHeading = Privobex.BuildMaster.Web.Controls.PageHeading;

using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service
{
    [ModalPage]
    [AlternateUrl("/Administration/Service/Overview.aspx", RedirectType = RedirectType.Temporary)]
    [PageTitle("Services Overview")]
    [Tag("service")]
    [CanonicalUrl("/administration/service")]
    [SecuredTaskRequired(SecuredTask.Administration_Installation)]
    internal sealed class ControlServiceModalPage : CanonicalPageBase
    {
        /// <summary>
        /// When this optional argument is present, the close button reads "Back" and tries to
        /// redirect here. The redirect still has to pass IsLocalUrl.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string RedirectUrl { get; set; }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl()
        {
            return BuildBaseUrl<ControlServiceModalPage>();
        }
        /// <summary>
        /// Adds RedirectUrl as a query-string argument, so the close button can return the user to
        /// the calling page.
        /// </summary>
        public static string BuildUrl(string redirectUrl)
        {
            return BuildBaseUrl<ControlServiceModalPage>(
                Arg("RedirectUrl", redirectUrl)
            );
        }

        protected override void CreateChildControls()
        {
            var ctlServiceError = new InfoBox
            {
                ID = "ctlServiceError",
                BoxType = InfoBox.InfoBoxTypes.Error,
                Controls =
                {
                    new P { ID = "ctlServiceErrorMessage" }
                }
            };

            var ctlServiceInfo = new BuildMasterStyledTable();
            ctlServiceInfo
                .AddHeaderRow()
                .AddHeaderCell("Services Overview")
                .ColSpanLastCell(2);

            var btnRestart = new Button { CssClass = "buttonMinor", Text = "Restart Web Application" };
            // ASP.NET restarts the application when the contents of the bin folder change, so
            // writing this file forces a restart. Redirecting to the raw URL then reloads the same
            // page.
            btnRestart.Click += (s, e) =>
            {
                File.WriteAllText(MapPath("~/bin/reset"), "reset");
                Response.Redirect(Request.RawUrl);
            };

            MainContent.Add(
                new PageHeading
                {
                    Description = "Configures the status of the BuildMaster service and allows for the web application to be restarted."
                },
                ctlServiceError,
                ctlServiceInfo,
                new ActionButtonContainer(btnRestart)
            );

            // Both buttons return false on the client, so they never post back. They run script
            // functions that call the StartService and StopService handlers.
            var btnStop = new Button { ID = "btnStop", Text = "Stop Service", CssClass = "buttonMinor", OnClientClick = "stopService();return false;" };
            var btnStart = new Button { ID = "btnStart", Text = "Start Service", CssClass = "buttonMinor", OnClientClick = "startService();return false;" };

            var ctlNoOptions = new InfoBox
            {
                ID = "ctlNoOptions",
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Controls = { new LiteralControl("Control operations are unavailable at this time due to the service's status.") }
            };
            var ctlStopWarning = new InfoBox
            {
                ID = "ctlStopWarning",
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Controls = { new LiteralControl("Stopping the service will cause any builds to immediately fail. In addition, notifications and scheduled builds will no longer run.") }
            };

            // The status cell's AjaxBlock is filled from RefreshServiceStatus and refreshes on its
            // RefreshInterval. The Options cell holds the stop warning, both buttons and the
            // no-options notice together.
            ctlServiceInfo
                .AddRow()
                .AddCell("Name:").WidthLastCell(85)
                .AddCell(CoreExConfig.ServiceName)
                .AddRow()
                .AddCell("Status:")
                .AddCell(
                    new AjaxBlock(RefreshServiceStatus) { ID = "ctlServiceStatus", RefreshInterval = 4000 }
                )
                .AddRow()
                .AddCell("Options:")
                .AddCell(
                    new Div(ctlStopWarning) { Style = "float: left; width: 80%;" },
                    new ActionButtonContainer(btnStart, btnStop) { Style = "float: right; width: 15%; margin-top: 25px;" },
                    ctlNoOptions
                );

            // Reads "Back" when a RedirectUrl was supplied, and "Close" when there is nothing to
            // return to.
            var btnClose = new PostBackButtonLink { InnerText = (RedirectUrl != null) ? "Back" : "Close" };
            btnClose.Click += (s, e) =>
            {
                // A null or non-local RedirectUrl falls through to closing the modal, so no
                // redirect ever leaves the current host.
                if (RedirectUrl != null && IsLocalUrl(RedirectUrl))
                {
                    Response.Redirect(RedirectUrl);
                }
                else
                {
                    this.CloseModalWindow(false);
                }
            };

            // The anonymous object's members are replacements for the script resource. The script
            // receives handler endpoints for the three static methods.
            MainContent.Add(
                new InlineScriptResource
                {
                    ResourceName = "Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service.ControlService.js",
                    Replacements = new
                    {
                        StartService = DelegateHandler.Create(StartService),
                        StopService = DelegateHandler.Create(StopService),
                        RefreshServiceStatus = DelegateHandler.Create(RefreshServiceStatus),
                    }
                },
                new ActionButtonContainer(btnClose)
            );
        }
        private bool IsLocalUrl(string url)
        {
            Uri target;
            if (!Uri.TryCreate(Request.Url, url, out target))
                return false;

            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase);
        }

        private sealed class HiddenStatusControl : LiteralControl
        {
            /// <summary>
            /// Renders a hidden input with id sc-status, whose value is the given status text.
            /// </summary>
            public HiddenStatusControl(string status)
                : base("<input id=\"sc-status\" type=\"hidden\" value=\"" + status + "\" />")
            {
            }
        }

        /// <summary>
        /// These handlers repeat the page's security requirement because they can be requested
        /// directly, apart from the page. The first attribute writes any exception as text in the
        /// response.
        /// </summary>
        [WriteExceptionsAsText]
        [SecuredTaskRequired(SecuredTask.Administration_Installation)]
        private static void StopService(HttpContext context) => ServiceUtil.Stop();

        [WriteExceptionsAsText]
        [SecuredTaskRequired(SecuredTask.Administration_Installation)]
        private static void StartService(HttpContext context) => ServiceUtil.Start();

        /// <summary>
        /// Creates a ServiceController on each call and disposes it through using. Its output is
        /// the hidden status input first, then the icon and status text.
        /// </summary>
        private static void RefreshServiceStatus(HttpContext context)
        {
            try
            {
                using (var service = new ServiceController(CoreExConfig.ServiceName))
                {
                    // Decode maps Running to Success and Stopped to Failed. Every other state,
                    // such as StartPending, maps to NotApplicable.
                    var icon = new StatusImg { Status =
                        Privobex.BuildMaster.Util.Decode<StatusType>(
                            service.Status,
                            ServiceControllerStatus.Running, StatusType.Success,
                            ServiceControllerStatus.Stopped, StatusType.Failed,
                            StatusType.NotApplicable
                        ),
                        Size = 36
                    }.ToString();

                    new HiddenStatusControl(service.Status.ToString()).RenderControl(new HtmlTextWriter(context.Response.Output));

                    context.Response.Write(icon + " " + service.Status);
                }
            }
            catch (Exception ex)
            {
                // Reached when the status can't be read, for example when no service with that
                // name is installed. The hidden value becomes "Unknown", and the visible text
                // shows a failed icon with the exception message.
                new HiddenStatusControl("Unknown").RenderControl(new HtmlTextWriter(context.Response.Output));
                context.Response.Write(string.Format("{0} Unknown: {1}", new StatusImg { Status = StatusType.Failed, Size = 36 }, ex.Message));
            }
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without DEBUG. The
        /// button hides itself once IgnoreServiceWarning is set to true.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AddIgnoreServiceErrorButton(ControlCollection container)
        {
            var btnIgnoreServiceErrors = new PostBackButtonLink { InnerText = "Ignore Service Errors" };
            btnIgnoreServiceErrors.Click += delegate { WebConfig.IgnoreServiceWarning = true; };

            container.Add(new Div { Visible = !WebConfig.IgnoreServiceWarning, Style = "margin-top: 10px;", Controls = { btnIgnoreServiceErrors } });
        }
    }
}
