/*
 * Renders a modal that lists the requested extensions, shows whether each will be installed or
 * updated and what its status is, and starts their download when the install button is posted
 * back. The shared ExtensionDownloader state picks the mode. With no download running, the page
 * shows the IDs from the Extensions argument and an install button. While a download is running,
 * it rebuilds the rows from the downloader's own queue and adds a script that polls
 * HandleStatusRequest. Starting a download redirects back to this page, so the next render takes
 * the in-progress path. With nothing requested and nothing running, the user goes straight to
 * RedirectUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using P = Privobex.Web.Controls.SimpleHtml.P;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Extensions
{
    /// <summary>
    /// Call this with a list of extension IDs and redirect URL. We'll check with the gallery,
    /// install each of them here, then redirect the user to the redirect URL.
    /// </summary>
    [ModalPage]
    [Tag("extensibility")]
    [SecuredTaskRequired(SecuredTask.ManageInstalledExtensions)]
    [CanonicalUrl("/administration/extensions/install")]
    [SecuredTaskRequired(SecuredTask.InstallExtensions)]
    internal sealed class InstallExtensionsModalPage : CanonicalPageBase
    {
        public InstallExtensionsModalPage()
        {
            this.Title = "Install or Update Extension";
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        /// <summary>
        /// Extensions to install/update (passed by URL)
        /// </summary>
        [QueryStringArgument]
        public string Extensions { get; set; }
        
        /// <summary>
        /// Non-modal redirect URL once the extensions have been installed (passed by URL)
        /// </summary>
        [QueryStringArgument]
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Y/N flag. When true, the final redirect goes to the page that opened the modal instead
        /// of the modal itself. This holds both for the immediate close below and for the polling
        /// script's redirectTarget.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        public bool RedirectParentPage { get; set; }

        /// <summary>
        /// The extensions string must be in the serialized form that
        /// Persistence.DeserializeToStringArray reads back in ExtensionsToInstall.
        /// </summary>
        public static string BuildUrl(string extensions, string redirectUrl, bool redirectParentPage = false)
        {
            return BuildBaseUrl<InstallExtensionsModalPage>(
                Arg("Extensions", extensions),
                Arg("RedirectUrl", redirectUrl),
                Arg("RedirectParentPage", redirectParentPage)
            );
        }

        /// <summary>
        /// Deserialized on every read, so each access parses the query string value again.
        /// </summary>
        private string[] ExtensionsToInstall
        {
            get { return Persistence.DeserializeToStringArray(this.Extensions); }
        }

        /// <summary>
        /// Accepts only a non-empty URL without control characters that cannot be read as pointing
        /// to another host or scheme.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Any(char.IsControl))
                return false;
            // Rejects a leading double slash, a slash followed by a backslash, or a leading
            // backslash, since a browser can treat these as a link to another server.
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;

            int colon = url.IndexOf(':');
            int delimiter = url.IndexOfAny(new[] { '/', '?', '#' });
            return colon < 0 || (delimiter >= 0 && delimiter < colon);
        }

        /// <summary>
        /// Polled by the install script. It reports the downloader's shared progress values as
        /// JSON, and currentExtensionIndex matches the N in each extstatus_N span built below.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ManageInstalledExtensions)]
        private static void HandleStatusRequest(HttpContext ctx)
        {
            ctx.Response.ContentType = "text/plain";
            JavaScript.WriteJson(ctx.Response.Output, new
            {
                totalExtensions = ExtensionDownloader.ExtensionsToUpdate.Count,
                currentExtensionIndex = ExtensionDownloader.CurrentDownloadIndex,
                status = ExtensionDownloader.Status,
                restartCountdown = ExtensionDownloader.RestartCountdown,
                hasError = ExtensionDownloader.HasError
            });
            ctx.Response.Flush();
        }

        /// <summary>
        /// Target of the [view log] link. It writes the downloader's log, or an empty body when
        /// there is none yet.
        /// </summary>
        [SecuredTaskRequired(SecuredTask.ManageInstalledExtensions)]
        private static void HandleLogRequest(HttpContext ctx)
        {
            var log = ExtensionDownloader.Log ?? string.Empty;
            ctx.Response.ContentType = "text/plain";
            ctx.Response.Write(log);
            ctx.Response.Flush();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Checked before any branch, so even the early redirects below only use a URL that
            // passed IsLocalUrl.
            if (!IsLocalUrl(this.RedirectUrl))
                throw new ArgumentException("Invalid redirect URL.");

            // Captured once; every row status and visibility choice below uses this value.
            var isInstalling = ExtensionDownloader.InProgress;

            IEnumerable<string> extensionsToInstall;

            if (isInstalling)
            {
                // We're in an install in progress... so let's show the status of our current install
                extensionsToInstall = ExtensionDownloader.ExtensionsToUpdate;
            }
            else if (this.ExtensionsToInstall.Length > 0)
            {
                // We haven't started an install yet, but we're being asked to install 
                extensionsToInstall = ExtensionsToInstall;
            }
            else
            {
                // Nothing requested and nothing running. Either close the modal and send the
                // parent to RedirectUrl, or redirect the modal itself.
                if (this.RedirectParentPage)
                {
                    this.CloseModalWindow(this.RedirectUrl);
                    return;
                }
                else
                {
                    this.Response.Redirect(this.RedirectUrl);
                    return;
                }
            }

            //Get a list of extensions from the web-gallery
            var extsFromGallery = ExtensionDownloader.Gallery.GetGalleryExtensions(forceRefresh: false);
            // A null gallery list stops the render with an error rather than building rows without
            // version data.
            if (extsFromGallery == null)
            {
                throw new InvalidOperationException("Unable to contact extension gallery.");
            }

            //Get a list of extensions that are already installed
            var installed = ExtensionDownloader.Gallery.GetInstalledExtensions();


            var installorupdate = new BuildMasterStyledTable()
                .AddHeaderRow()
                    .AddHeaderCell("Extension")
                    .AddHeaderCell("Action")
                    .AddHeaderCell("Status")
                    .WidthLastCell(175);

            // Row position in the list being shown. It is compared with CurrentDownloadIndex and
            // used in each status span's id.
            int currentIndex = 0;

            foreach (var extensionID in extensionsToInstall)
            {
                // One unknown ID aborts the whole page, so no rows are shown at all.
                if (!extsFromGallery.ContainsKey(extensionID))
                {
                    throw new ArgumentException(string.Format("Extension {0} was not found in the extension gallery.", extensionID));
                }

                bool isInstalled = installed.ContainsKey(extensionID);

                //version text
                LiteralControl lblVersion = new LiteralControl();

                if (isInstalled)
                {
                    // Shown with ToString(2), or as "(unknown)" when the installed record has no
                    // version.
                    var installedVersion = installed[extensionID].Version;
                    lblVersion.Text = string.Format("Update v{0} to <b>v{1}</b>",
                        installedVersion != null ? installedVersion.ToString(2) : "(unknown)",
                        extsFromGallery[extensionID].Version);
                }
                else
                {
                    lblVersion.Text = string.Format("Install <b>v{0}</b>",
                        extsFromGallery[extensionID].Version);
                }

                //status control
                string imgUrl;
                string statusText;

                // Status comes from position. With CurrentDownloadIndex at 2, rows 0 and 1 show
                // complete, row 2 shows downloading, and later rows are pending. When nothing is
                // installing, every row is pending.
                if (isInstalling && currentIndex < ExtensionDownloader.CurrentDownloadIndex)
                {
                    // completed extension
                    imgUrl = "~/Resources/Images/Icons/status-success.svg";
                    statusText = " Download Complete";
                }
                else if (isInstalling && currentIndex == ExtensionDownloader.CurrentDownloadIndex)
                {
                    // current extension
                    imgUrl = "~/Resources/Images/Icons/status-loading.gif";
                    statusText = " Downloading...";
                }
                else
                {
                    //pending
                    imgUrl = "~/Resources/Images/Icons/status-pending.svg";
                    statusText = " Pending";
                }

                installorupdate.AddRow()
                    .AddCell(extensionID)
                    .AddCell(lblVersion)
                    .AddCell(
                        //wrap inner controls in a span, so the script can just rewrite the whole block
                        new LiteralControl(string.Format("<span id=\"extstatus_{0}\">", currentIndex)),
                        new Image() { ImageUrl = imgUrl },
                        new Span() { InnerText = statusText },
                        new LiteralControl("</span>")
                );

                currentIndex++;
            }

            var lblStatus = new Span() { ID = "ctlStatus" };

            var lnkLog = new HyperLink()
            {
                ID = "lnkErrorLog",
                Text = "[view log]",
                Target = "_blank",
                NavigateUrl = DelegateHandler.Create(HandleLogRequest)
            };

            // Hidden through CSS visibility rather than Visible = false, so the link is still
            // rendered and only displayed once an error is reported.
            if (!ExtensionDownloader.HasError)
                lnkLog.Style.Add(HtmlTextWriterStyle.Visibility, "hidden");

            MainContent.Add(
                new PageHeading()
                {
                    Title = this.Title
                },
                new P("BuildMaster enables source control, issue tracking, and other types of integration through the use of extensions. Because the provider you have selected is not installed by default, it will be installed for you and ready to configure after you click \"Install This Extension\" below.")
                {
                    Visible = !isInstalling
                }
            );

            // Shown only while installing. Its single header cell spans the two columns of the
            // status row.
            var statusTable = new BuildMasterStyledTable() { Visible = isInstalling }
                .AddHeaderRow()
                    .AddHeaderCell()
                .ColSpanLastCell(2)
                    .AddRow()
                    .AddCell(
                        new LiteralControl("<b>Installation Status</b>")
                    )
                    .WidthLastCell(150)
                    .AddCell(
                        new Image() { ImageUrl = "~/Resources/Images/Icons/status-loading.gif" },
                        new LiteralControl("&nbsp;"),
                        lblStatus,
                        new LiteralControl("&nbsp;"),
                        lnkLog
                );

            var btnInstall = new PostBackButtonLink()
            {
                InnerText = "Install This Extension",
            };

            // Starts downloading the requested IDs, passing the physical path of ~/bin/reset.
            // Redirecting to the same raw URL then re-renders the page in its in-progress mode.
            btnInstall.Click += (s, e) =>
            {
                ExtensionDownloader.Download(this.ExtensionsToInstall, this.MapPath("~/bin/reset"));
                this.Response.Redirect(this.Request.RawUrl);
            };

            // The explanation, restart warning and install button appear only before a download
            // starts.
            var infoBox = new InfoBox()
            {
                BoxType = InfoBox.InfoBoxTypes.Information,
                Visible = !isInstalling,
                Controls = {
                    new P("Installing these extensions will cause the BuildMaster service and web site to restart, causing any currently executing builds/deployments to immediately fail."),
                    btnInstall
                }
            };

            MainContent.Add(new Control[]
            {
                statusTable,
                installorupdate,
                infoBox
            });

            // The polling script is added only in the in-progress mode. It receives resolved image
            // URLs, the status handler URL, and where and to what URL to redirect.
            if (isInstalling)
            {
                MainContent.Add(
                    new InlineScriptResource()
                    {
                        ResourceName = "Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions.InstallExtensions.js",
                        Replacements = new
                        {
                            statusUrl = ResolveUrl(DelegateHandler.Create(HandleStatusRequest)),
                            successImageUrl = ResolveUrl("~/Resources/Images/Icons/status-success.svg"),
                            loadingImageUrl = ResolveUrl("~/Resources/Images/Icons/status-loading.gif"),
                            failImageUrl = ResolveUrl("~/Resources/Images/Icons/status-fail.svg"),
                            redirectTarget = RedirectParentPage ? "parent" : "window",
                            redirectUrl = RedirectUrl
                        }
                    }
                );
            }
        }
    }
}
