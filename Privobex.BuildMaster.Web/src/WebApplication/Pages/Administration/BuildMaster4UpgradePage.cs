/*
 * Renders an administration checklist of upgrade steps and decides whether that checklist still
 * needs to be shown. ShouldDisplay combines live checks with three stored completion flags. The
 * live checks look for extensions that failed to load and servers that are not ready. The
 * constructor turns that result into the persistent HideChecklist setting. CreateChildControls
 * builds one info box per step: the two live checks pick error or information styling from their
 * own result, while the three manual steps go through CreateCompletableInfoBox. Its button sets
 * the matching flag and redirects back here, so the page is rebuilt from the new state.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Configuration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Licensing;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;

using InfoBox = Privobex.Web.Controls.InfoBox;
using ServerStatus = Privobex.BuildMaster.Data.Domains.ServerStatus;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [LicenseNotRequired]
    [Tag("configuration")]
    [PageTitle("BuildMaster Upgrade Checklist")]
    [CanonicalUrl("/administration/buildmaster4")]
    [SecuredTaskRequired(SecuredTask.Administration_BuildMaster)]
    internal sealed class BuildMaster4UpgradePage : CanonicalPageBase
    {
        public BuildMaster4UpgradePage()
        {
            // Runs on every request for this page, including the postback from a Mark Completed
            // button. Once ShouldDisplay reports false, the flag becomes true. Because
            // ShouldDisplay returns false whenever the flag is set, nothing here clears it again,
            // so the checklist stays hidden even if an extension or server later fails.
            if (!BuildMaster4Config.HideChecklist)
                BuildMaster4Config.HideChecklist = !ShouldDisplay();
        }

        public static string BuildUrl()
        {
            return BuildBaseUrl<BuildMaster4UpgradePage>();
        }
        /// <summary>
        /// Returns true while any step is outstanding: an extension with load exceptions, a server
        /// flagged by AreServersUninclused, or any of the three manual flags still false. The live
        /// checks query the extensions and the database on each call, and the constructor calls
        /// this on every page construction.
        /// </summary>
        public static bool ShouldDisplay()
        {
            //if set, always return false
            if (BuildMaster4Config.HideChecklist)
                return false;

            // LoadExceptions is tested for null before Count, so an extension whose load result
            // carries no exception list counts as loaded.
            return ExtensionsManager.GetExtensions().Any(e => e.LoadResult.LoadExceptions != null && e.LoadResult.LoadExceptions.Count > 0) ||
                   AreServersUninclused() ||
                   !BuildMaster4Config.GaveFeeback ||
                   !BuildMaster4Config.TestedPlans ||
                   !BuildMaster4Config.TookTour;
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new PageHeading() { Title = this.Title },
                new InfoBox(
                    InfoBox.InfoBoxTypes.Information,
                    new H2("Welcome to BuildMaster " + this.GetType().Assembly.GetName().Version.ToString(2) + "!"),
                    new P("BuildMaster 4 was a pretty big upgrade. Not only did we completely overhaul the UI, but we also made many architectural and behavioral changes to the software. This list will guide you through updating the rest of your BuildMaster installation.")
                ),
                CreateAgentsInfoBox(),
                CreateExtensionsInfoBox(),
                this.CreateCompletableInfoBox(
                    BuildMaster4Config.TookTour,
                    () => BuildMaster4Config.TookTour = true,
                    new H2("Familiarize yourself with the new UI"),
                    new P("We put a lot of effort in making BuildMaster easier to use for both new and existing users. But like any other software, a new look & feel can take some getting used to. Please read and share the below article to see what we updated and why."),
                    new P(
                        new A("KB #1068 - BuildMaster 4.0 UI and UX Tour")
                        {
                            Href = "http://vendor.example/support/kb/1068/buildmaster-40-ui-and-ux-tour?utm_source=buildmaster&utm_medium=upgradechecklist&utm_campaign=bminternal4"
                        }
                    )
                ),
                this.CreateCompletableInfoBox(
                    BuildMaster4Config.TestedPlans,
                    () => BuildMaster4Config.TestedPlans = true,
                    new H2("Test your deployment plans"),
                    new P("The deployment execution engine was completely rewritten in BuildMaster 4.0; although we've tested it as thoroughly as possible, nothing is 100%. Thus, before doing that big production deployment, make sure your builds and deployments still behave as they did before.")
                ),
                this.CreateCompletableInfoBox(
                    BuildMaster4Config.GaveFeeback,
                    () => BuildMaster4Config.GaveFeeback = true,
                    new H2("Give us your feedback"),
                    new P
                    {
                        InnerHtml = "We'd love to hear how your upgrade experience went, and what you think of the changes! "
                                    + "When you get a moment, please send us a quick email (<a href=\"mailto:support@vendor.example?subject=BuildMaster4.0 Feedback\">support@vendor.example</a>) letting us know what you think."
                    }
                ),
                new InfoBox(
                    InfoBox.InfoBoxTypes.Optional,
                    new H2("(Optional) Run UTC date fix tool"),
                    new P("Dates in BuildMaster are now stored in the database in UTC as opposed to local time. A database change script has already updated the historic dates, but any dates recorded during daylight saving time will be off by one hour. If this presents an auditing/compliance problem, we have a UTC date tool that can fix these dates. It can be run at any time."),
                    new P(
                        new A("KB #1065 - Running the UTC date fix tool")
                        {
                            Href = "http://vendor.example/support/kb/1065/running-the-utc-date-fix-tool?utm_source=buildmaster&utm_medium=upgradechecklist&utm_campaign=bminternal4"
                        }
                    )
                )
            );
        }

        private static bool AreServersUninclused()
        {
            // Passes YN.No to the server query and returns true if any entry of type Server has a
            // status other than Ready. Entries of other server types are ignored, so an empty
            // result, or one holding only non-Server entries, gives false.
            return StoredProcs.Environments_GetServers(YN.No).Execute().Any(s => (s.ServerStatus_Code != ServerStatus.Ready && s.ServerType_Code == ServerTypeCodes.Server));
        }
        private InfoBox CreateExtensionsInfoBox()
        {
            // Same test as in ShouldDisplay, written with Any() instead of Count > 0. The two need
            // to agree, or the box styling and the checklist visibility would contradict each
            // other.
            bool broken = ExtensionsManager.GetExtensions().Any(e => e.LoadResult.LoadExceptions != null && e.LoadResult.LoadExceptions.Any());
            // All three children are always created; only their Visible flags differ. When broken,
            // the guidance and the Manage Extensions button show under error styling. Otherwise
            // only the up-to-date message shows.
            return new InfoBox(
                broken ? InfoBox.InfoBoxTypes.Error : InfoBox.InfoBoxTypes.Information,
                new H2("Upgrade all of your extensions"),
                new Div(
                    new P("Because of the .NET Platform and SDK changes, all extensions built against pre-4.0 SDK versions must be updated.  Your custom-built extensions must be recompiled against the new SDK."),
                    new P(
                        new A("KB#1075 - Upgrading Extensions in BuildMaster 4.0")
                        {
                            Href = "http://vendor.example/support/kb/1075/upgrading-extensions-in-buildmaster-40?utm_source=buildmaster&utm_medium=upgradechecklist&utm_campaign=bminternal4"
                        }
                    )
                ) { Visible = broken },
                new P("All extensions are up to date; no further action is needed.") { Visible = !broken },
                new ActionButtonContainer(
                    new ButtonLink() { InnerText = "Manage Extensions", Href = ExtensionsOverviewPage.BuildUrl() }
                ) { Visible = broken }
            );
        }
        private InfoBox CreateAgentsInfoBox()
        {
            // Uses the same server check as ShouldDisplay, so this box turns to error styling in
            // exactly the cases that keep the checklist visible on the agent side.
            bool broken = AreServersUninclused();
            // Visibility follows the same pattern as the extensions box: the guidance and the
            // Manage Agents button are shown only when a server is not ready, and the ready
            // message only when none is.
            return new InfoBox(
                broken ? InfoBox.InfoBoxTypes.Error : InfoBox.InfoBoxTypes.Information,
                new H2("Upgrade all of your agents"),
                new Div(
                    new P("Because of the .NET Platform change, pre-4.0 agents cannot be automatically upgraded from BuildMaster."),
                    new P(
                        new A("KB#1064 - Upgrading Agents to BuildMaster 4.0")
                        {
                            Href = "http://vendor.example/support/kb/1064/upgrading-agents-for-buildmaster-40?utm_source=buildmaster&utm_medium=upgradechecklist&utm_campaign=bminternal4"
                        }
                    )
                ) { Visible = broken },
                new P("All active agents report ready status; no further action is needed.") { Visible = !broken },
                new ActionButtonContainer(
                    new ButtonLink() { InnerText = "Manage Agents", Href = ServerOverviewPage.BuildUrl() }
                ) { Visible = broken }
            );
        }
        /// <summary>
        /// completed picks the styling and whether the button is added. complete is the setter run
        /// when the button is clicked. contents form the box body in the order given.
        /// </summary>
        private InfoBox CreateCompletableInfoBox(bool completed, Action complete, params Control[] contents)
        {
            // Outstanding steps are styled Important, so they stand out from finished ones shown
            // as Information.
            var infobox = new InfoBox(
                completed ? InfoBox.InfoBoxTypes.Information : InfoBox.InfoBoxTypes.Important,
                contents
            );
            var link = new PostBackButtonLink()
            {
                InnerText = "Mark Completed"
            };
            link.Click += (s, e) =>
            {
                complete();
                // Redirecting after the setter reloads the page with a fresh GET, so every box is
                // rebuilt from the updated flags. A browser refresh then does not repost the
                // click.
                Response.Redirect(BuildUrl());
            };

            // Completed steps get no button and show only their content. The handler above is
            // still attached, but it is never rendered for them.
            if(!completed)
                infobox.Controls.Add(new ActionButtonContainer(link));

            return infobox;
        }
    }
}
