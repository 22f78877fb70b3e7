/*
 * Shows whether a newer release exists and lets an administrator choose when to be reminded of
 * updates. Opening the page clears the stored update-available flag and queries Gallery for
 * available updates. It wraps the answer in UpdateSummary, which compares the version of the
 * assembly defining BuildMasterConfig with the version the gallery reports. Exactly one of three
 * info boxes is visible: gallery unreachable, newer version available, or up to date. The reminder
 * drop-down lists four notification checkers, and saving stores the chosen checker's config value
 * and reloads the page.
 */
using System;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Web.ExtensionDownloader;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [PageTitle("BuildMaster Updates and Notification Settings")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuildMasterConfig)]
    [CanonicalUrl("/administration/updates")]
    internal sealed class UpdatesPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional=true)]
        public string ReturnUrl { get; set; }

        public static string BuildUrl(string returnUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<UpdatesPage>(Arg("ReturnUrl", returnUrl));
        }

        protected override async Task CreateChildControlsAsync()
        {
            // The flag is reset before the lookup, so it stays cleared even when the lookup throws
            // or finds a newer version.
            BuildMasterConfig.System.SoftwareUpdateAvailable = false;

            // Failures while reading the returned object are absorbed inside UpdateSummary; an
            // exception thrown by the await itself is not caught here.
            var updatesSummary = new UpdateSummary(await Gallery.GetAvailableUpdatesAsync(true, true, null));

            var ddlReminder = new Select
            {
                ID = "ddlReminder"
            };
            // The order of this array is the order of the drop-down options.
            var checkers = new UpdateNotificationChecker[]
            {
                new ImmediatelyShowUpdateNotification(),
                new MinorVersionUpdateNotification(),
                new MajorVersionUpdateNotification(),
                new NeverShowUpdateNotification()
            };
            foreach (var checker in checkers)
                ddlReminder.Items.Add(new Option(checker.Description, checker.ConfigValue));

            // Preselecting by the checker's ConfigValue, rather than by the raw stored text, means
            // the drop-down shows the value as CreateFromConfigValue interprets it.
            var currentChecker = UpdateNotificationChecker.CreateFromConfigValue(BuildMasterConfig.Extensions.NextCheck);
            ddlReminder.SelectedValue = currentChecker.ConfigValue;

            var saveButton = new PostBackButtonLink("Save Notification Setting", () =>
            {
                // The posted value also goes through CreateFromConfigValue, so what is saved is
                // the checker's own ConfigValue and not the raw form text. The redirect then
                // reloads the page with the new setting in effect.
                BuildMasterConfig.Extensions.NextCheck = UpdateNotificationChecker.CreateFromConfigValue(ddlReminder.SelectedValue).ConfigValue;
                this.RedirectAndCompleteRequest(BuildUrl());
            });

            var div = new Div
            (
                new InfoBox(InfoBoxType.Information,
                    new P("Update checking is configured as: \"" + currentChecker.Description + "\"."),
                    new P("You can specify when you want to be alerted of new BuildMaster software updates.")
                ),
                new SlimFormField("Next notification:", ddlReminder),
                new ActionButtonContainer(
                    saveButton
                )
            );

            // Shown only when UpdateSummary could not read the gallery's version. The two boxes
            // below both require GalleryAvailable and split on NewerVersionAvailable, so exactly
            // one of the three is visible.
            var info = new InfoBox
            {
                BoxType = InfoBoxType.Warning,
                Visible = !updatesSummary.GalleryAvailable,
                Controls =
                {
                    new P
                    (
                        "The BuildMaster update service could not be contacted. You may visit ",
                        new A("vendor.example/buildmaster/release-notes")
                        {
                            Href = "https://vendor.example/buildmaster/release-notes?utm_source=buildmaster&utm_medium=noconnect&utm_campaign=bminternal5"
                        },
                        " to find the latest version of BuildMaster."
                    )
                }
            };

            // Visible checks GalleryAvailable before NewerVersionAvailable, but MessageHtml is
            // built even while the box is hidden. The first button passes the installed version as
            // major.minor.build.
            var updateAvailable = new InfoBox
            {
                BoxType = InfoBoxType.Warning,
                Visible = updatesSummary.GalleryAvailable && updatesSummary.NewerVersionAvailable,
                Controls =
                {
                    new P(new LiteralControl(updatesSummary.MessageHtml)),
                    new ActionButtonContainer(
                        new ButtonLink
                        {
                            InnerText = "See What's New",
                            Href = "https://my.vendor.example/buildmaster/update?from=" + updatesSummary.InstalledVersion.ToString(3),
                            Target = "_blank"
                        },
                        new ButtonLink
                        {
                            InnerText = "Download Update",
                            Href = "https://vendor.example/buildmaster/download"
                        }
                    )
                }
            };

            // Uses the same MessageHtml as the box above; when no newer version exists, that
            // property yields the up-to-date text.
            var upToDate = new InfoBox
            {
                BoxType = InfoBoxType.Success,
                Visible = updatesSummary.GalleryAvailable && !updatesSummary.NewerVersionAvailable,
                Controls = { new P(new LiteralControl(updatesSummary.MessageHtml)) }
            };

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { this.Title, string.Empty }
                },
                new Privobex.Web.Controls.Layout.ContentContainer(
                    info,
                    updateAvailable,
                    upToDate,
                    new Div(div)
                )
            );
        }

        /// <summary>
        /// Captures one update lookup. The installed version comes from the assembly that defines
        /// BuildMasterConfig, and the latest version comes from the gallery result.
        /// </summary>
        private sealed class UpdateSummary
        {
            public UpdateSummary(Gallery.UpdateInfo updates)
            {
                this.InstalledVersion = typeof(BuildMasterConfig).Assembly.GetName().Version;
                // Any exception while reading the gallery's version, including the one from a null
                // result, leaves GalleryAvailable false and LatestVersion unset.
                try
                {
                    this.LatestVersion = updates.BuildMasterVersion;
                    this.GalleryAvailable = true;
                }
                catch
                {
                    this.GalleryAvailable = false;
                }
            }

            public bool GalleryAvailable { get; }
            public Version InstalledVersion { get; }
            public Version LatestVersion { get; }
            public Exception LoadException { get; }
            public string MessageHtml
            {
                get
                {
                    if (this.NewerVersionAvailable)
                    {
                        return "There is a newer version of BuildMaster available for download. " +
                            "The latest version is <b>" + this.LatestVersion.ToString(3) + "</b>, " +
                            "but you have <b>" + this.InstalledVersion.ToString(3) + "</b> installed. " + this.VersionTypeMessageHtml;
                    }
                    else
                    {
                        return "BuildMaster is currently up to date. " +
                            "The latest version is <b>" + this.InstalledVersion.ToString(3) + "</b>, " +
                            "which is exactly the same as the version running.";
                    }
                }
            }

            public string VersionTypeMessageHtml
            {
                get
                {
                    // NoUpdates has no case of its own and gets the default text. That happens
                    // when NewerVersionAvailable is true only because of the revision number.
                    return AH.Switch<VersionType, string>(this.Type)
                            .Case(VersionType.Major, "This upgrade is a Major version upgrade. Major version upgrades introduce breaking API/SDK changes, major database changes, and possible sweeping UI and functionality updates.")
                            .Case(VersionType.Minor, "This upgrade is a Minor version upgrade. Minor versions introduce new features but typically do not introduce breaking API changes, and may contain backwards-incompatible database changes.")
                            .Case(VersionType.Maintenance, "This upgrade is a maintenance version upgrade. Maintenance versions do not introduce API breaking changes and are typically used to fix bugs. " +
                                "Occasionally, new and possibly hidden features and database changes may be added, but they are backwards compatible with previous maintenance versions. " +
                                "It is only recommended to upgrade to this version if the following release notes affect your use of BuildMaster.")
                            .Default("The update checker could not determine the type of version change.")
                        .End();
                }
            }
            /// <summary>
            /// Compares components from major downward and returns at the first larger one. For
            /// installed 6.1.5, latest 6.2.0 gives Minor and latest 7.0.0 gives Major. Only
            /// strictly larger components count, so equal major, minor and build give NoUpdates.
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
            /// <summary>
            /// Uses System.Version ordering, which also compares the revision component that Type
            /// ignores.
            /// </summary>
            public bool NewerVersionAvailable
            {
                get { return this.LatestVersion > this.InstalledVersion; }
            }

            /// <summary>
            /// Listed from largest change to none, matching the order in which Type tests the
            /// components.
            /// </summary>
            public enum VersionType
            {
                Major,
                Minor,
                Maintenance,
                NoUpdates
            }
        }
    }
}
