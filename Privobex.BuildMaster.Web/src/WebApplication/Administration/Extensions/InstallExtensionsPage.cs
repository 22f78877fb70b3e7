/*
 * Renders a modal page that installs or updates extensions from the extension gallery, and reports
 * progress while ExtensionDownloader runs. The first request lists the requested extensions with
 * their planned actions and an Install button. The button starts the download and reloads the
 * page, which then reads the shared ExtensionDownloader state (InProgress, ExtensionsToUpdate,
 * CurrentDownloadIndex) to show per-row progress. Once installing, a client script polls
 * HandleStatusRequest for status and can fetch HandleLogRequest's log text. When done, the script
 * goes to a redirect URL that GetLocalRedirectUrl has limited to this host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using static Privobex.PrivobexLib;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.RenderDelegator;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.Administration_ConfigureSystem)]
    [SecuredTaskRequired(SecuredTask.Administration_Extensions)]
    [ModalPage]
    [Tag("extensibility")]
    [PageTitle("Install or Update Extensions")]
    [CanonicalUrl("/administration/extensions/install")]
    internal sealed class InstallExtensionsPage : CanonicalPageBase
    {
        [QueryStringArgument]
        public string Extensions { get; set; }
        [QueryStringArgument]
        public string RedirectUrl { get; set; }
        [YNQueryStringArgument(IsOptional = true)]
        public bool RedirectParentPage { get; set; }

        /// <summary>
        /// Parses the Extensions query argument on each access, so every caller gets a fresh array;
        /// its length drives both the requested-list branch and the singular or plural wording of
        /// the button and warning.
        /// </summary>
        private string[] ExtensionsToInstall
        {
            get { return Util.Persistence.DeserializeToStringArray(this.Extensions); }
        }

        /// <summary>
        /// Returns the URL to this page.
        /// </summary>
        public static string BuildUrl(string extension, string redirectUrl, bool redirectParentPage = false)
        {
            return BuildBaseUrl<InstallExtensionsPage>(
                Arg(nameof(Extensions), extension),
                Arg(nameof(RedirectUrl), redirectUrl),
                Arg(nameof(RedirectParentPage), redirectParentPage)
            );
        }
        /// <summary>
        /// Returns the URL to this page.
        /// </summary>
        public static string BuildUrl(IEnumerable<string> extensions, string redirectUrl, bool redirectParentPage = false)
        {
            // Joins the names with commas into the single Extensions argument; an empty sequence
            // yields an empty string, which leads CreateChildControls to the plain redirect
            // branch.
            return BuildBaseUrl<InstallExtensionsPage>(
                Arg(nameof(Extensions), string.Join(",", extensions)),
                Arg(nameof(RedirectUrl), redirectUrl),
                Arg(nameof(RedirectParentPage), redirectParentPage)
            );
        }

        protected override void CreateChildControls()
        {
            // Read once so the whole render uses one consistent value, even if a download starts
            // or ends meanwhile.
            bool isInstalling = ExtensionDownloader.InProgress;

            if (!isInstalling)
            {
                var statusResult = ServiceUtil.GetStatus();
                // A negative status or a service this process cannot both stop and start blocks
                // the install UI, since installing needs a restart; while a download is already in
                // progress this check is skipped.
                if (statusResult < 0 ||
                    !ServiceUtil.CanStop || !ServiceUtil.CanStart)
                {
                    MainContent.Add(
                        new InfoBox(
                            InfoBox.InfoBoxTypes.Warning,
                            new P(
                                statusResult == ExtendedServiceStatus.NotFound
                                    ? (object)"The BuildMaster service does not appear to be installed."
                                    : new object[]
                                          {
                                              "The BuildMaster web application does not have sufficient privileges to restart the BuildMaster service. See ",
                                              new A("KB#1090")
                                                  {
                                                      Href = "http://vendor.example/support/kb/1090",
                                                      Target = "_blank"
                                                  },
                                              " for troubleshooting information."
                                          }
                                )
                            )
                    );
                    // Leaves only the warning on the page; no table, button or script is added.
                    return;
                }
            }

            IEnumerable<string> extensions;
            // Resuming takes precedence over the query string, so a reload during installation
            // shows the list actually being downloaded.
            if (isInstalling)
            {
                // resume installation of extensions
                extensions = ExtensionDownloader.ExtensionsToUpdate;
            }
            else if (this.ExtensionsToInstall.Length > 0)
            {
                // show install/update status
                extensions = this.ExtensionsToInstall;
            }
            else
            {
                // no extensions to install; just redirect
                if (this.RedirectParentPage)
                {
                    // With no extensions the page does no work and sends the user on at once,
                    // either by closing the modal or by a normal redirect.
                    this.CloseModalWindow(this.GetLocalRedirectUrl());
                }
                else
                {
                    this.Response.Redirect(this.GetLocalRedirectUrl());
                }
                return;
            }

            IDictionary<string, ExtensionDownloader.Gallery.GalleryExtensionInfo> galleryExtensions =
                ExtensionDownloader.Gallery.GetGalleryExtensions(false);
            // Without gallery data no row can be classified, so rendering stops with an exception
            // rather than showing every extension as unavailable.
            if (galleryExtensions == null)
                throw new InvalidOperationException("Unable to contact extension gallery.");

            IDictionary<string, ExtensionDownloader.Gallery.ExtensionInfo> installedExtensions =
                ExtensionDownloader.Gallery.GetInstalledExtensions();

            var table = new BuildMasterStyledTable();
            table
                .AddHeaderRow()
                .AddHeaderCell("Extension")
                .AddHeaderCell("Action")
                .AddHeaderCell("Status")
                .WidthLastCell(175);
            var rownum = 0;
            foreach (var extension in extensions)
            {
                // Names missing from the gallery still get a row, and still consume a row number,
                // so row positions stay aligned with the download order.
                bool notFoundInGallery = !galleryExtensions.ContainsKey(extension);
                bool previouslyInstalled = installedExtensions.ContainsKey(extension);

                LiteralControl action = new LiteralControl();

                if (notFoundInGallery)
                {
                    action.Text = "Not Found on vendor.example";
                }
                else if (previouslyInstalled)
                {
                    var previousVersion = installedExtensions[extension].Version;
                    // Shows the installed version as major.minor, e.g. 5.2.1 becomes "5.2", beside
                    // the gallery version, giving "Update v5.2 to v5.3"; a null installed version
                    // prints "(unknown)".
                    action.Text = string.Format("Update v{0} to <b>v{1}</b>",
                        (previousVersion != null) ? previousVersion.ToString(2) : "(unknown)",
                        galleryExtensions[extension].Version);
                }
                else
                {
                    action.Text = string.Format("Install <b>v{0}</b>", galleryExtensions[extension].Version);
                }

                StatusType icon;
                string text;
                if (notFoundInGallery)
                {
                    icon = StatusType.Failure;
                    text = " Unavailable";
                }
                else if (isInstalling)
                {
                    // Rows before the current download index are done, the row at it is running,
                    // later rows wait; with index 1 and three rows this gives Download Complete,
                    // Downloading..., Pending.
                    if (rownum < ExtensionDownloader.CurrentDownloadIndex)
                    {
                        icon = StatusType.Success;
                        text = " Download Complete";
                    }
                    else if (rownum == ExtensionDownloader.CurrentDownloadIndex)
                    {
                        icon = StatusType.Running;
                        text = " Downloading...";
                    }
                    else
                    {
                        icon = StatusType.Queued;
                        text = " Pending";
                    }
                }
                else
                {
                    icon = StatusType.Queued;
                    text = " Pending";
                }

                table.AddRow()
                     .AddCell(extension)
                     .AddCell(action)
                     .AddCell(
                          new LiteralControl(string.Format("<span id=\"extstatus_{0}\">", rownum)),
                          new StatusImg { Status = icon },
                          new Span { InnerText = text },
                          new LiteralControl("</span>")
                     );

                rownum++;
            }

            Span ctlStatus = new Span { ID = "ctlStatus" };
            HyperLink lnkErrorLog = new HyperLink
            {
                ID = "lnkErrorLog",
                Text = "[view log]",
                Target = "_blank",
                NavigateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(HandleLogRequest)
            };

            // Hidden through CSS visibility rather than left out, so the link is always in the
            // markup and keeps its place in the layout.
            if (!ExtensionDownloader.HasError)
                lnkErrorLog.Style.Add(System.Web.UI.HtmlTextWriterStyle.Visibility, "hidden");

            var btnInstall = new PostBackButtonLink
                                 {
                                     InnerText = "Install " + (this.ExtensionsToInstall.Length > 1 ? "These Extensions" : "This Extension")
                                 };

            // Starts the download of the requested names, then reloads the same URL so the next
            // request, finding a download in progress, renders the status view instead of the
            // install prompt.
            btnInstall.Click += (s, e) =>
            {
                ExtensionDownloader.Download(this.ExtensionsToInstall, this.MapPath("~/bin/reset"));
                this.Response.Redirect(this.Request.RawUrl);
            };

            var warningBox =
                new InfoBox(InfoBox.InfoBoxTypes.Warning,
                    new P(
                        "Installing " +
                        (this.ExtensionsToInstall.Length > 1 ? "these extensions" : "this extension") +
                        " will cause the BuildMaster service and web site to restart, causing any currently executing builds/deployments to immediately fail.")
                    ,
                    new ActionButtonContainer(
                        btnInstall,
                        new CloseModalButtonLink()
                        )
                    )
                {
                    // The warning with the Install button and the status table are shown in
                    // opposite cases, so only one of them appears on a given render.
                    Visible = !isInstalling
                };

            var statusTable = new BuildMasterStyledTable
            {
                Visible = isInstalling
            };
            statusTable
                .AddHeaderRow()
                .AddHeaderCell().ColSpanLastCell(2)
                .AddRow()
                .AddCell(new LiteralControl("<b>Installation Status</b>")).WidthLastCell(150)
                .AddCell(
                    new StatusImg { Status = StatusType.Running },
                    new LiteralControl("&nbsp;"),
                    ctlStatus,
                    new LiteralControl("&nbsp;"),
                    lnkErrorLog
                );

            MainContent.Add(
                new P("BuildMaster enables source control, issue tracking, and other types of integration through the use of extensions. " +
                "Because the provider you have selected is not installed by default, it will be installed for you and ready to configure after " +
                "you click \"Install This Extension\" below.")
                {
                    Visible = !isInstalling
                },
                statusTable,
                table,
                warningBox
            );

            if (isInstalling)
            {
                // Builds the script path from this type's full name minus the
                // BuildMasterHttpModule namespace and its dot, with dots turned into slashes; for
                // a module namespace of Privobex.BuildMaster.Web this gives
                // WebApplication/Administration/Extensions/InstallExtensionsPage.js. The name must
                // start with that namespace or Substring cuts the wrong part.
                var installExtensionsScript = new MappedJavascriptResource { ResourcePath = typeof(InstallExtensionsPage).FullName.Substring(typeof(BuildMasterHttpModule).Namespace.Length + 1 /*+1 for trailing '.'*/).Replace('.', '/') + ".js" };
                installExtensionsScript.CompatibleVersions.Add(PrivobexLibCR.Versions.jq171);
                this.IncludeClientResource(installExtensionsScript);

                MainContent.Add(
                    new RenderJQueryDocReadyDelegator(w =>
                    {
                        // Emits a call to InstallExtensionsPage_Init with a JSON object holding
                        // the status polling URL, the three status icon URLs and the redirect
                        // settings; it runs on jQuery document ready and only while installing.
                        w.Write("InstallExtensionsPage_Init(");
                        PrivobexLib.Util.JavaScript.WriteJson(w, new
                        {
                            getStatusUrl = this.ResolveUrl(DynamicHttpHandling.GetProcessRequestDelegateUrl(HandleStatusRequest)),
                            successImageUrl = this.ResolveUrl("~/Resources/Images/Icons/status-success.svg"),
                            loadingImageUrl = this.ResolveUrl("~/Resources/Images/Icons/status-loading.gif"),
                            failImageUrl = this.ResolveUrl("~/Resources/Images/Icons/status-fail.svg"),
                            redirectParentPage = this.RedirectParentPage,
                            redirectUrl = this.GetLocalRedirectUrl()
                        });
                        w.Write(");");
                    }));
            }
        }
        /// <summary>
        /// Returns RedirectUrl only when it has no control characters and parses as a URI. A
        /// relative URL must not start with "//", "/\" or "\" and must contain no colon, so
        /// "/apps/3" passes and "//host/x" does not. An absolute URL must be http or https with the
        /// request's host, compared case-insensitively. Any other value, including an empty one,
        /// falls back to the application root.
        /// </summary>
        private string GetLocalRedirectUrl()
        {
            var url = this.RedirectUrl;
            Uri uri;
            if (!string.IsNullOrEmpty(url) && !url.Any(char.IsControl) && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                if (!uri.IsAbsoluteUri)
                {
                    if (!url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\") && !url.Contains(':'))
                        return url;
                }
                else if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, this.Request.Url.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return url;
                }
            }

            return this.ResolveUrl("~/");
        }
        /// <summary>
        /// Answers the client's polling with a JSON snapshot of the shared downloader state, sent
        /// as text/plain and flushed immediately; it requires only the Extensions task, not both
        /// tasks the page requires.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.Administration_Extensions)]
        private static void HandleStatusRequest(HttpContext ctx)
        {
            ctx.Response.ContentType = "text/plain";
            Util.JavaScript.WriteJson(ctx.Response.Output, new
            {
                numExtensionsTotal = ExtensionDownloader.ExtensionsToUpdate.Count,
                extensionNumInProgress = ExtensionDownloader.CurrentDownloadIndex,
                status = ExtensionDownloader.Status,
                seconds = ExtensionDownloader.RestartCountdown,
                hasError = ExtensionDownloader.HasError
            });
            ctx.Response.Flush();
        }
        [SecuredTaskRequired(SecuredTask.Administration_Extensions)]
        private static void HandleLogRequest(HttpContext ctx)
        {
            // A missing log is written as an empty body, so the log link never receives a null.
            var log = ExtensionDownloader.Log ?? string.Empty;
            ctx.Response.ContentType = "text/plain";
            ctx.Response.Write(log);
            ctx.Response.Flush();
        }
    }
}
