/*
 * Builds an administration page that lists installed extensions next to the versions the extension
 * gallery offers, lets an admin tick extensions to install or update, and edits the extensions
 * disk path. CreateChildControls first sends the user to the install status page if an updater run
 * has not finished, then queries the gallery. A failed query leaves the available-extensions map
 * null, which switches the table to a one-column read-only list and hides the install button.
 * Checkboxes are paired with names in a list of SelectableExtension objects that the install
 * button's click handler reads to build a comma-separated name list. Saving the path stores the
 * setting and writes a file under bin to restart the site; the path editor is locked unless the
 * service is stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using Default = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdministrationOverviewPage;
using ExtensionUpdater = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions.ExtensionUpdater;
using InstallExtensionsModalPage = Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage;
using InstallExtensionsStatusPage = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions.InstallExtensionsStatusPage;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Extensions
{
    /// <summary>
    /// Requests to the old .aspx address are answered with a temporary redirect of the
    /// TemporaryPreserveMethod kind.
    /// </summary>
    [AlternateUrl("/Administration/Extensions/Overview.aspx", RedirectType = RedirectType.TemporaryPreserveMethod)]
    [CanonicalUrl("/administration/extensions-forold")]
    [Tag("extensibility")]
    internal sealed class Overview : LegacyPageBase
    {
        public Overview()
        {
            // The same Title is reused as the PageHeading title at the end of CreateChildControls.
            this.Title  = "BuildMaster Extensions";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq152;
        /// <summary>
        /// Declares the administration task as the one this page performs; the base class acts on
        /// it.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.BuildMasterAdmin };

        public static string BuildUrl() => BuildBaseUrl<Overview>();

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // With the null-conditional access, a missing updater gives null rather than false, so
            // the redirect happens only when an updater exists and is not done.
            if (ExtensionUpdater.Current?.Done == false)
            {
                this.Response.Redirect(InstallExtensionsStatusPage.BuildUrl());
                return;
            }

            // Merely opening this page clears the update reminder flag, whether or not anything
            // gets installed.
            CoreExConfig.ExtensionUpdateCheck_ShowReminder = false;

            IDictionary<string, ExtensionDownloader.Gallery.GalleryExtensionInfo> availableExtensions;
            // Any exception from the gallery query is swallowed and turns into a null map; the
            // rest of the method reads null as "gallery unreachable".
            try
            {
                var info = ExtensionDownloader.Gallery.GetAvailableUpdates(true, false);
                availableExtensions = info.Extensions;
                var updateCheckVersion = info.BuildMasterVersion;
            }
            catch (Exception)
            {
                availableExtensions = null;
            }

            // True whenever the gallery answered, even if no installed extension has a newer
            // version.
            bool updatesAvailable = availableExtensions != null;

            var table = new BuildMasterStyledTable();
            table.AddHeaderRow()
                .AddHeaderCell("Extensions");

            // With gallery data each row has three cells (checkbox, description, status), so the
            // header spans three columns.
            if (updatesAvailable)
                table.ColSpanLastCell(3);

            var installedExtensions = ExtensionDownloader.Gallery.GetInstalledExtensions();
            var selectableExtensions = new List<SelectableExtension>();

            foreach (var ext in installedExtensions.Values)
            {
                // Built-in extensions are recognised only by this exact summary text and are never
                // listed.
                if (ext.Summary == "Built-in Extensions")
                    continue;

                // Entries without a name or version can't be matched against the gallery or
                // compared, so they get no row.
                if (string.IsNullOrEmpty(ext.Name) || ext.Version == null)
                    continue;

                // An installed extension absent from the gallery stays custom with a null latest
                // version.
                bool isCustomExt = true;
                Version latestVersion = null;
                var installedVersion = ext.Version;

                table.AddRow();

                if (updatesAvailable)
                {
                    ExtensionDownloader.Gallery.GalleryExtensionInfo avail;
                    if (availableExtensions.TryGetValue(ext.Name, out avail))
                    {
                        isCustomExt = false;
                        latestVersion = avail.Version;
                    }

                    // Checked by default but enabled only when the gallery version is strictly
                    // newer: installed 1.2 against gallery 1.3 enables it, 1.3 against 1.3 does
                    // not. For custom extensions the && stops before comparing against the null
                    // latest version. Only enabled boxes enter the selectable list, so a checked
                    // but disabled box never feeds an install.
                    var chkInstall = new CheckBox() { Checked = true, Enabled = !isCustomExt && latestVersion > installedVersion };
                    if (chkInstall.Enabled)
                        selectableExtensions.Add(new SelectableExtension() { CheckBox = chkInstall, Name = ext.Name });

                    table.AddCell(chkInstall)
                        .AddCell(
                            new LiteralControl(Format("<b>{0}</b> (v{1})<br />{2}", ext.Name, ext.Version, ext.Summary))
                        );

                    if (isCustomExt)
                    {
                        table.AddCell(
                            new Image() { ImageUrl = "~/Resources/Images/Icons/status-na.svg" },
                            new LiteralControl(" Custom Extension")
                        );
                    }
                    else
                    {
                        // A local version newer than the gallery's also counts as up to date.
                        if (installedVersion >= latestVersion)
                        {
                            table.AddCell(
                                new Image() { ImageUrl = "~/Resources/Images/Icons/status-success.svg" },
                                new LiteralControl(" Up to Date")
                            );
                        }
                        else
                        {
                            table.AddCell(
                                new Image() { ImageUrl = "~/Resources/Images/Icons/status-pending.svg" },
                                new LiteralControl(Format(" Update Available (v{0})", latestVersion))
                            );
                        }
                    }

                    table.WidthLastCell(175);
                }
                else
                {
                    // Without gallery data each row gets a single cell, matching the unspanned
                    // header.
                    table.AddCell(
                        new LiteralControl(Format("<b>{0}</b> (v{1})<br />{2}", ext.Name, ext.Version, ext.Summary))
                    );
                }
            }

            if (updatesAvailable)
            {
                // Gallery extensions that are not installed get an unchecked, enabled checkbox and
                // a "Not Installed" status; the match is by name key.
                foreach (var ext in availableExtensions.Values)
                {
                    if (!installedExtensions.ContainsKey(ext.Name))
                    {
                        var chkInstall = new CheckBox();
                        selectableExtensions.Add(new SelectableExtension() { CheckBox = chkInstall, Name = ext.Name });

                        table.AddRow()
                            .AddCell(chkInstall)
                            .AddCell(
                                new LiteralControl(Format("<b>{0}</b><br />{1}", ext.Name, ext.Summary))
                            )
                            .AddCell(
                                new Image() { ImageUrl = "~/Resources/Images/Icons/status-pending.svg" },
                                new LiteralControl(" Not Installed")
                            )
                            .WidthLastCell(175);
                    }
                }
            }

            // Hidden when the gallery query failed, since then there is nothing to select.
            var btnInstallExts = new Button() { Text = "Install Selected Extensions", CssClass = "button", Visible = updatesAvailable};
            // Runs on postback after this method has rebuilt the controls, and reads the list
            // built in that same call. The checkbox states can only map back to the right names if
            // the rows are rebuilt in the same order. Names are joined with commas, e.g. ticking A
            // and B passes "A,B" to the install page; with nothing ticked the user stays here.
            btnInstallExts.Click += (s, e) =>
            {
                var selectedExtensions = selectableExtensions
                    .FindAll(i => i.CheckBox.Checked)
                    .ConvertAll(i => i.Name)
                    .ToArray();

                if (selectedExtensions.Length > 0)
                    this.Response.Redirect(InstallExtensionsModalPage.BuildUrl(string.Join(",", selectedExtensions)));
            };

            // The footer spans three columns even in the one-column layout, where the button is
            // hidden anyway.
            table.AddFooterRow().AddCell(btnInstallExts).ColSpanLastCell(3);                                                                            

            // Shown if any loaded extension reports a failed load; the link leads to
            // ViewLoadResults for details.
            var ifLoadError = new InfoBox()
            {
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Visible = ExtensionsManager.GetExtensions().Where(e => !e.LoadResult.Loaded).Any(),
                Controls =
                {
                    new LiteralControl("<p>"),
                    new HtmlEncodedLiteral("Some extensions have failed to load. See the Extension Load Results page for more information."),
                    new LiteralControl("</p>"),
                    new HyperLinkButton()
                    {
                        Text = "View Extension Load Results",
                        HyperLinkType = HyperLinkButton.HyperLinkTypes.StandAlone,
                        NavigateUrl = WUtil.RoutedUrl<ViewLoadResults>()
                    }
                }
            };

            // Shown only when the gallery query failed.
            var ifUpdateCheckError = new InfoBox()
            {
                BoxType = InfoBox.InfoBoxTypes.Information,
                Visible = !updatesAvailable,
                Controls =
                {
                    new LiteralControl("<p>"),
                    new HtmlEncodedLiteral("The BuildMaster Extension Gallery could not be contacted. You may visit "),
                    new HyperLink() { Text = "privobex.com/buildmaster/extensions", NavigateUrl = "http://privobex.com/buildmaster/extensions" },
                    new HtmlEncodedLiteral(" to download and install extensions manually."),
                    new LiteralControl("</p>")
                }
            };

            // Starts hidden; made visible further down when the service is not stopped.
            var ifServiceCant = new InfoBox()
            {
                BoxType = InfoBox.InfoBoxTypes.Information,
                Visible = false,
                Controls =
                {
                    new LiteralControl(string.Format("The extension path cannot be changed while the <a href=\"{0}\">BuildMaster service</a> is running.", WUtil.RoutedUrl<ControlServiceModalPage>())),
                }
            };

            var ifUpdatingExtensions = new InfoBox()
            {
                BoxType = InfoBox.InfoBoxTypes.Information,
                Controls =
                {
                    new HtmlEncodedLiteral("Note that updating the extensions disk path will restart the website, causing a brief outage of BuildMaster.")
                }
            };


            // Filled and shown by the save handler when the entered path does not exist.
            var ctlPathNotFoundError = new InfoBox() { BoxType = InfoBox.InfoBoxTypes.Warning, Visible = false };


            // Prefilled with the currently configured extensions path.
            var ctlExtPath = new FileBrowserTextBox()
            {
                ServerId = 1,
                Width = 500,
                Text = CoreExConfig.ExtensionsPath
            };

            var sectionWrapper = new HtmlGenericControl("div");
            sectionWrapper.Style[HtmlTextWriterStyle.Width] = "540px";
            sectionWrapper.Controls.Add(ctlExtPath);

            var btnSave = new Button()
            {
                Text = "Save Changes",
                CssClass = "button"
            };
            // The entered path must exist as a directory on the web server at save time; otherwise
            // the warning is shown and nothing is saved.
            btnSave.Click += (s, e) =>
            {
                if (!Directory.Exists(ctlExtPath.Text))
                {
                    // Clearing first stops repeated failed saves from stacking messages.
                    ctlPathNotFoundError.Controls.Clear();
                    ctlPathNotFoundError.Add("The path you entered, '" + ctlExtPath.Text + "', was not found. The Extensions Path must be a path that exists on disk.");
                    ctlPathNotFoundError.Visible = true;
                    return;
                }
                else
                {
                    ctlPathNotFoundError.Visible = false;
                }

                // The setting is written before the restart marker, so the restarted site reads
                // the new path.
                CoreExConfig.ExtensionsPath = ctlExtPath.Text;

                // A change in the bin folder makes ASP.NET restart the application, which is how
                // the new path takes effect; the file's text does not matter.
                File.WriteAllText(Server.MapPath("~/bin/reset"), "Dummy file to force a site reset");
                this.Response.Redirect(WUtil.RoutedUrl<Default>());
            };

            // Any status other than Stopped, including transitional ones, locks the path box and
            // hides the save button and restart note.
            if (ServiceUtil.GetStatus() != ExtendedServiceStatus.Stopped)
            {
                ifServiceCant.Visible = true;
                ctlExtPath.Enabled = false;

                btnSave.Visible = false;
                ifUpdatingExtensions.Visible = false;
            }

            this.MainContent.Add(
                new PageHeading()
                {
                    Title = this.Title,
                    Description =
                        "An extension adds new functionality or integration to BuildMaster. For example, many extensions add " +
                        "new Actions or Providers for Source Control/Issue Tracking systems to BuildMaster."
                },
                ifLoadError,
                ifUpdateCheckError,
                table,
                new HtmlGenericControl("h2") { Controls = { new LiteralControl("Extensions Library Path") } },
                ifServiceCant,
                ifUpdatingExtensions,
                ctlPathNotFoundError,
                new FormFieldGroup(
                    "Extensions Library Path",
                    "The path on disk where BuildMaster extensions are stored.",
                    true,
                    new StandardFormField(
                        "Path:",
                        sectionWrapper
                    )
                ),
                btnSave
            );
        }

        /// <summary>
        /// Each argument is turned into a string and HTML-encoded, while the format string is
        /// emitted as given, so only it may carry tags; e.g. Format("&lt;b&gt;{0}&lt;/b&gt;",
        /// "a&lt;b") gives "&lt;b&gt;a&amp;lt;b&lt;/b&gt;".
        /// </summary>
        private static string Format(string format, params object[] args)
        {
            var safeArgs = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                safeArgs[i] = HttpUtility.HtmlEncode(args[i].ToString());
            }

            return string.Format(format, safeArgs);
        }

        /// <summary>
        /// Pairs a checkbox with the extension name it stands for, so the install handler can turn
        /// checked boxes back into names.
        /// </summary>
        private sealed class SelectableExtension
        {
            public CheckBox CheckBox { get; set; }
            public string Name { get; set; }
        }
    }
}
