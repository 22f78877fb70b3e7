/*
 * Builds an administration page that checks for a newer release and lets an administrator choose
 * when update notifications appear. Each time the controls are built, CreateChildControls clears
 * the update reminder flag and then constructs an UpdateSummary. The summary reads the running
 * assembly's version and asks the extension gallery for the latest release and its release notes.
 * The summary decides which of three info boxes is visible and supplies their text, and
 * ReleaseNotesSummary renders the notes under the update message. A drop-down of notification
 * checkers edits the stored next-check setting; its button saves the choice and redirects back
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Web.WebApplication.Administration
{
    [Tag("updates")]
    [CanonicalUrl("/administration/updates")]
    [AlternateUrl("/Administration/Updates.aspx", RedirectType = RedirectType.Permanent307)]
    internal sealed class Updates : LegacyPageBase
    {
        public Updates()
        {
            this.Title = "BuildMaster Updates and Notification Settings";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq152;
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTasks.AdminDownloads };

        /// <summary>
        /// All data is gathered once, in the constructor; every other member is computed from those
        /// stored values, so they reflect the gallery query made when this summary was created.
        /// </summary>
        private sealed class UpdateSummary
        {
            public bool GalleryAvailable { get; private set; }
            public System.Version InstalledVersion { get; private set; }
            public System.Version LatestVersion { get; private set; }
            public Exception LoadException { get; private set; }
            public IDictionary<Version, ExtensionDownloader.Gallery.ReleaseNote[]> ReleaseNotes { get; private set; }

            public UpdateSummary()
            {
                // The installed version comes from the assembly that defines Util, not from the
                // gallery.
                this.InstalledVersion = typeof(Util).Assembly.GetName().Version;

                // Any failure reaching or reading the gallery is swallowed. GalleryAvailable stays
                // false and ReleaseNotes stays null, which ReleaseNotesSummary handles by
                // rendering nothing.
                try
                {
                    var updates = ExtensionDownloader.Gallery.GetAvailableUpdates(withLatestBuildMasterReleaseVersion: true, withReleaseNotes: true);
                    this.LatestVersion = updates.BuildMasterVersion;
                    this.ReleaseNotes = updates.ReleaseNotes;
                    this.GalleryAvailable = true;
                }
                catch
                {
                    this.GalleryAvailable = false;
                }
            }
            public enum VersionType
            {
                Major,
                Minor,
                Maintenance,
                NoUpdates
            }
            public string MessageHtml =>
                this.NewerVersionAvailable
                ? "There is a newer version of BuildMaster available for download. The latest version is <b>" + this.LatestVersion.ToString(3) + "</b>, but you have <b>" + this.InstalledVersion.ToString(3) + "</b> installed. " + this.VersionTypeMessageHtml + " Here are a list of release notes since the installed version:"
                : "BuildMaster is currently up to date. The latest version is <b>" + this.InstalledVersion.ToString(3) + "</b>, which is exactly the same as the version running.";

            /// <summary>
            /// Maps Type to explanatory text. The Major and Minor texts insert LatestVersion into
            /// the upgrade-notes link through string.Format, and NoUpdates falls to the default
            /// message.
            /// </summary>
            public string VersionTypeMessageHtml
            {
                get
                {
                    switch (this.Type)
                    {
                        case VersionType.Major:
                            return string.Format("This upgrade is a Major version upgrade. Major version upgrades introduce breaking API/SDK changes, major database changes, and possible sweeping UI and functionality updates. " +
                                "Visit the <a href=\"http://links.example/upgrade-notes?product=buildmaster&version={0}\">Upgrade Notes</a> page for a complete list of changes and risk introduced in this version.", this.LatestVersion);
                        case VersionType.Minor:
                            return string.Format("This upgrade is a Minor version upgrade. Minor versions introduce new features but typically do not introduce breaking API changes, and may contain backwards-incompatible database changes. " +
                                "Visit the <a href=\"http://links.example/upgrade-notes?product=buildmaster&version={0}\">Upgrade Notes</a> page for a complete list of changes and risk introduced in this version.", this.LatestVersion);
                        case VersionType.Maintenance:
                            return "This upgrade is a Maintenance version upgrade. Maintenance versions do not introduce API breaking changes and are typically used to fix bugs. " +
                                "Occasionally new and possibly hidden features and database changes may be added, but they will be backwards compatible with previous maintenance versions. It is only recommended to upgrade to this version if the following release notes affect your use of BuildMaster.";
                        default:
                            return "The update checker could not determine the type of version change.";
                    }
                }
            }
            /// <summary>
            /// Compares components from most to least significant and returns at the first test
            /// that passes. Against installed 5.2.3, latest 6.0.0 gives Major. Latest 5.3.0 gives
            /// Minor, because Major is not higher and Minor 3 &gt; 2. Latest 5.2.4 gives
            /// Maintenance. The revision component is never compared.
            /// </summary>
            public VersionType Type
            {
                get
                {
                    if (this.LatestVersion.Major > this.InstalledVersion.Major)
                        return VersionType.Major;
                    if (this.LatestVersion.Minor > this.InstalledVersion.Minor)
                        return VersionType.Minor;
                    if (this.LatestVersion.Build > this.InstalledVersion.Build)
                        return VersionType.Maintenance;

                    return VersionType.NoUpdates;
                }
            }

            public bool NewerVersionAvailable => this.LatestVersion > this.InstalledVersion;
        }

        private sealed class ReleaseNotesSummary : Control
        {
            private IDictionary<Version, ExtensionDownloader.Gallery.ReleaseNote[]> releaseNotes;

            public ReleaseNotesSummary(IDictionary<System.Version, ExtensionDownloader.Gallery.ReleaseNote[]> releaseNotes) => this.releaseNotes = releaseNotes;

            protected override void CreateChildControls()
            {
                // A null dictionary means the gallery query failed; no markup is emitted at all.
                if (this.releaseNotes == null)
                    return;

                this.Controls.AddLiteral("<br /><br />");
                // Versions are listed newest first, each heading printed with three components.
                foreach (var pair in this.releaseNotes.OrderByDescending(pair => pair.Key))
                {
                    this.Controls.AddLiteral("<h3>Changes in {0}:</h3>", pair.Key.ToString(3));
                    this.Controls.AddLiteral("<ul>");
                    // Issue IDs and titles come from the gallery, so both are HTML-encoded before
                    // going into the literal markup.
                    foreach (var note in pair.Value)
                        this.Controls.AddLiteral("<li><strong>{0}</strong> - {1}</li>", HttpUtility.HtmlEncode(note.IssueId), HttpUtility.HtmlEncode(note.Title));

                    this.Controls.AddLiteral("</ul>");
                }
            }
        }

        public static string BuildUrl() => BuildBaseUrl<Updates>();

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The reminder flag is reset whenever the page builds its controls, postbacks
            // included.
            CoreExConfig.BuildMasterUpdateCheck_ShowReminder = false;
            // Constructing the summary queries the gallery synchronously, so every request that
            // builds this page waits on that query.
            var summary = new UpdateSummary();

            // The three boxes have mutually exclusive Visible conditions. A gallery failure shows
            // only this one; otherwise NewerVersionAvailable chooses between the update and
            // up-to-date boxes, so exactly one box is visible.
            var ctlGalleryError = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Visible = !summary.GalleryAvailable,
                Controls =
                        {
                             new P
                             {
                                    Controls =
                                    {
                                        new HtmlEncodedLiteral("The BuildMaster update service could not be contacted. You may visit "),
                                        new HyperLink { Text="downloads.example/buildmaster", NavigateUrl="http://downloads.example/buildmaster" },
                                        new HtmlEncodedLiteral(" to update BuildMaster manually.")
                                    }
                             }
                        }
            };

            // MessageHtml and the notes control are created even while this box is hidden.
            var ctlUpdatesAvailable = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Visible = summary.GalleryAvailable && summary.NewerVersionAvailable,
                Controls =
                        {
                            new P { InnerHtml = summary.MessageHtml },
                            new ReleaseNotesSummary(summary.ReleaseNotes)
                        }
            };

            var ctlNoUpdatesAvailable = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Success,
                Visible = summary.GalleryAvailable && !summary.NewerVersionAvailable,
                Controls =
                        {
                            new P
                            {
                                InnerHtml = summary.MessageHtml
                            }
                        }
            };

            var ddlReminder = new DropDownList { ID = "ddlReminder" };

            // Each checker supplies its Description as the item text and its ConfigValue as the
            // item value. That value is what gets stored and later turned back into a checker by
            // CreateFromConfigValue.
            var checkers = new UpdateNotificationChecker[]
            {
                 new ImmediatelyShowUpdateNotification(),
                 new MinorVersionUpdateNotification(),
                 new MajorVersionUpdateNotification(),
                 new NeverShowUpdateNotification()
            };

            foreach (var checker in checkers)
                ddlReminder.Items.Add(new ListItem(checker.Description, checker.ConfigValue));

            // ASP.NET throws when SelectedValue matches no existing item, so the stored
            // ConfigValue has to be one of these four checkers.
            ddlReminder.SelectedValue = CoreExConfig.ExtensionUpdateCheck_Next.ConfigValue;
            var ctlUpdateScheduleAction = new Button
            {
                CssClass = "button",
                Text = "Update Notification Setting"
            };
            // After saving, the handler redirects to the routed URL so the page is rebuilt on a
            // fresh request. Without that, the group description below, read during this build,
            // would still show the old setting.
            ctlUpdateScheduleAction.Click += (s, e) =>
                {
                    CoreExConfig.ExtensionUpdateCheck_Next = UpdateNotificationChecker.CreateFromConfigValue(ddlReminder.SelectedValue);
                    Response.Redirect(WUtil.RoutedUrl<Updates>());
                };

            var updateReminderGroup = new FormFieldGroup(
                "Configure Auto-Update Notification",
                string.Format("Update checking is configured as: \"{0}\". <br /><br />You can specify when you want to be alerted of new BuildMaster software updates.", CoreExConfig.ExtensionUpdateCheck_Next.Description),
                true,
                new StandardFormField("Next Notification:", ddlReminder),
                new StandardFormField("", ctlUpdateScheduleAction)
            );

            this.MainContent.Add(
                new PageHeading { Title = this.Title, Description = "Checks if there are newer versions of the BuildMaster software available for download." },
                ctlGalleryError,
                ctlUpdatesAvailable,
                ctlNoUpdatesAvailable,
                new LiteralControl("<h2>Automatic Update Notification Configuration</h2>"),
                updateReminderGroup
            );
        }
    }
}
