/*
 * Renders the home page. ProcessRequestAsync may redirect unlicensed users first.
 * CreateChildControlsAsync then builds a banner, either a top panel or a getting-started
 * checklist, and a two-column body: deployments and releases on the left, help links and a news
 * feed on the right. The internet probe, release table and RSS download run later in [AjaxMethod]
 * callbacks, which write HTML straight to the response so the page itself does not wait on them.
 * GetLatestNews and CreateRightPanel share the news HTML through the ASP.NET cache under one key.
 * The checklist reads the onboarding settings and can also change them, so rendering the page may
 * hide the guide for later requests.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Server;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers;
using Privobex.UPack.Net;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.Serialization;
using Privobex.BuildMaster.Applications.Management;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [CanonicalUrl("/")]
    [PageTitle("System Overview")]
    [LicenseNotRequired]
    internal sealed partial class BuildMasterOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Returns this page's URL; the unlicensed-install warning also uses it as its "try
        /// refreshing" link.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<BuildMasterOverviewPage>();

        /// <summary>
        /// Redirects only when the license is invalid and the guide is hidden. While the guide is
        /// still shown, an unlicensed user stays here and sees the activation warning in the
        /// checklist instead.
        /// </summary>
        public override Task ProcessRequestAsync(HttpContext context)
        {
            if (!LicensingInformation.Current.IsValid && BuildMasterConfig.Onboarding.HideGettingStartedOnHomePage)
            {
                context.Response.Redirect(Administration.Licensing.LicensingOverviewPage.BuildUrl());
                // Returns a finished task without calling the base handler once the redirect has
                // been issued.
                return PrivobexLib.NullTask;
            }

            return base.ProcessRequestAsync(context);
        }

        /// <summary>
        /// Opens one Context for every panel that needs data and disposes it when the controls are
        /// built. Arguments are evaluated left to right. With the flag false, the banner reads
        /// "Welcome" and CreateOoobControls runs. If that call finds every step done, it sets the
        /// flag to true and returns an empty control. That request then shows the welcome banner
        /// over an empty guide, and the next request takes the top-panel branch.
        /// </summary>
        protected override async Task CreateChildControlsAsync()
        {
            using (var db = new Context())
            {
                this.MainContent.Add(
                    !BuildMasterConfig.Onboarding.HideGettingStartedOnHomePage ? new Banner("Welcome to BuildMaster!") : new Banner(this.Title),
                    new ContentContainer(
                        BuildMasterConfig.Onboarding.HideGettingStartedOnHomePage ? await this.CreateTopPanel(db) : await this.CreateOoobControls(db),
                        new TwoColumnContainer(await this.CreateLeftPanel(db), this.CreateRightPanel())
                    )
                );
            }
        }

        /// <summary>
        /// Derives the six step states from live data and settings, then builds the whole
        /// checklist. Each step's visibility depends only on those derived values.
        /// </summary>
        private async Task<ISimpleControl> CreateOoobControls(Context db)
        {
            // The application list comes from the application cache, so this count also feeds the
            // "more applications" step and the completion test.
            var applications = ApplicationCache.GetApplications(false);

            // The tutorial application is the first one whose name matches the configured tutorial
            // name, ignoring case. The "other" application is the first one whose name does not
            // match. When the configured name is null, Equals returns false for every application,
            // so every application counts as "other" and the tutorial id stays null.
            var tutorialApplicationId = applications.FirstOrDefault(a => a.Application_Name.Equals(BuildMasterConfig.Onboarding.TutorialApplicationName, StringComparison.OrdinalIgnoreCase))?.Application_Id;
            var otherApplicationId = applications.FirstOrDefault(a => !a.Application_Name.Equals(BuildMasterConfig.Onboarding.TutorialApplicationName, StringComparison.OrdinalIgnoreCase))?.Application_Id;

            var users = await db.Users_GetUsersAsync();
            // True when every user is named Admin (case-insensitive) and the current directory is
            // the built-in one. With no users at all, All returns true.
            var onlyBuiltInAdmin = users.All(u => u.User_Name.Equals("Admin", StringComparison.OrdinalIgnoreCase)) && User.CurrentUserDirectory is Privobex.BuildMaster.Extensibility.UserDirectories.BuiltInDirectory;

            var privileges = await db.Security_GetPrivilegesAsync();
            // Case-sensitive exact match on both names. Only an Administer grant held by the
            // principal literally named "Anonymous" counts.
            var anonymousHasAdminAccess = privileges.Any(p => p.Role_Name == "Administer" && p.Principal_Name == "Anonymous");
            
            var servers = (await db.Servers_GetServersAsync()).ToList();
            // True when every server's persisted agent configuration deserializes to a local
            // agent. A configuration that throws while deserializing counts as not local, so it
            // makes the result false. An empty server list yields true.
            var serversNotConfigured = servers.All(s =>
            {
                try
                {
                    return Persistence.DeserializeFromPersistedObjectXml(s.Agent_Configuration) is Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent;
                }
                catch
                {
                    return false;
                }
            });

            // Every step is complete. Note that Count > 2 needs at least three applications, for
            // example the tutorial plus two others.
            if (tutorialApplicationId != null
            	&& BuildMasterConfig.Onboarding.FreeBookModalOpened
            	&& otherApplicationId != null
            	&& !onlyBuiltInAdmin
            	&& !anonymousHasAdminAccess
            	&& !serversNotConfigured
            	&& applications.Count > 2)
            {
                // The first time all steps are seen complete, the guide is hidden and nothing is
                // rendered. OnboardingComplete itself is left unchanged on this path.
                if (!BuildMasterConfig.Onboarding.OnboardingComplete)
                {
                    BuildMasterConfig.Onboarding.HideGettingStartedOnHomePage = true;
                    return new SimpleVirtualCompositeControl();
                }

                // Reached only when OnboardingComplete was already true. The assignment keeps it
                // true, and the checklist below renders with its steps shown as done.
                BuildMasterConfig.Onboarding.OnboardingComplete = true;
            }

            // Collects the optional welcome boxes and then the step boxes, in display order.
            var control = new SimpleVirtualCompositeControl();

            // Shown only before a tutorial application exists. The two licence boxes use opposite
            // Visible conditions, so exactly one of them renders. The internet check is deferred
            // to CheckForInternet behind a loading placeholder.
            if (tutorialApplicationId == null)
            {
                control.Add(
                    new InfoBox(InfoBoxType.Success, // Welcome
                        new H2("BuildMaster has been installed successfully!"),
                        new P("To get started, we've created the following guide that will walk you through the recommended steps to get up and running with BuildMaster."),
                        new P("This getting started guide will automatically be hidden once you've completed the last step, or you can go to ", new A(Administration.AllSettingsPage.BuildUrl() + "#Onboarding.HideGettingStartedOnHomePage", "Admin > All Settings"), " to show or hide this guide completely.")
                    ) { Visible = LicensingInformation.Current.IsValid },

                    new InfoBox(InfoBoxType.Warning, // You dont have a license, but youve got BuildMaster!
                        new H2("BuildMaster has been installed successfully, but..."),
                        new P("Your license key wasn't be automatically activated. This can happen if BuildMaster can't talk to the vendor.example (see the box below), or sometimes ",
	                            "the activation process timed out, and this page was displayed instead. You can ",
	                            new A(BuildUrl(), "try refreshing"), " this page, or manually activating the license."),
                        new ActionButtonContainer(
                            new OpenModalButtonLink(Administration.Licensing.AutoActivatePage.BuildUrl(), "Activate License...") { RefreshOnClose = true }
                        )
                    ) { Visible = !LicensingInformation.Current.IsValid },

                    new AjaxDelegateRenderer(CheckForInternet) // internet access check
                    {
                        LoadingContent = new InfoBlock("Checking for internet access...") { BlockType = InfoBlockType.Standardization, Solid = false }
                    }
                );
            }

            control.Controls.Add(
                new InfoBox(InfoBoxType.Information,
                    new H2("TODO: Create Tutorial Application"),
                    new P("The easiest way to learn BuildMaster is with some hands-on training! We've built a quick ",
                            "sample application that shows you just how easy it is to use BuildMaster for CI/CD pipelines. ",
                            "You'll also be able to see some historical data, too! Note that you can recreate or delete this sample at any time, so explore away!"),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(ImportTutorialApplicationPage.BuildUrl(), "Create Tutorial Application...")
                    )
                ) { Visible = LicensingInformation.Current.IsValid && tutorialApplicationId == null && otherApplicationId == null },
                new InfoBox(InfoBoxType.Success, // done: tutorial app created!
                    new H2("✓ Tutorial Application Created",
                        new ActionButtonContainer(new ButtonLink(Applications.ApplicationOverviewPage.BuildUrl(tutorialApplicationId ?? 0), "View Application")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = tutorialApplicationId != null || otherApplicationId != null },

                new InfoBox(InfoBoxType.Information, // next step: create new app
                    new H2("TODO: Create your first real application"),
                    new P("What application should you automate first? As discussed in Chapter 2 of ", new ModalHyperLink(FreeBookInfoPage.BuildUrl(false), "How to Win at CI/CD"), ", your POC will should not only demonstrate the technical aspects of CI/CD to your colleagues, but also demonstrate the benefits to the business."),
                    new P("Pick the Goldilocks problem to solve. If it's too trivial (like a basic website), then your colleagues / higher-ups may not see the real value in your efforts. If it's too monstrous, it might be too risky to even try (if you can even automate it). You can't run a marathon without training."),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateFirstApplicationPage.BuildUrl(), "Create New Application...")
                    )
                ) { Visible = tutorialApplicationId != null && otherApplicationId == null },
                new InfoBox(InfoBoxType.Success, // done: created first app
                    new H2("✓ Create your first real application",
                        new ActionButtonContainer(new ButtonLink(Applications.ApplicationOverviewPage.BuildUrl(otherApplicationId ?? 0), "View Application")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = otherApplicationId != null },

                new InfoBox(InfoBoxType.Information, // next step: book
                    new H2("TODO: Request a free copy of \"How to Win at CI/CD\""),
                    new P("Privobex's founder and CEO, Pat Morgan, wrote the book on adopting CI/CD in organizations. While this book isn't a BuildMaster training guide per se, it will help you learn how to use BuildMaster to setup a CI/CD pipeline and demonstrate to stakeholders that your automation efforts have real value and are worth the investment."),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(FreeBookInfoPage.BuildUrl(true), "No thanks") { RefreshOnClose = true },
                        new OpenModalButtonLink(FreeBookInfoPage.BuildUrl(false), "Get My Free Copy...") { RefreshOnClose = true }
                    )
                ) { Visible = otherApplicationId != null && !BuildMasterConfig.Onboarding.FreeBookModalOpened },
                new InfoBox(InfoBoxType.Success, // done: book requested
                    new H2("✓ Free \"How to Win at CI/CD\" book requested",
                        new ActionButtonContainer(new OpenModalButtonLink(FreeBookInfoPage.BuildUrl(false), "Get Another Copy")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = BuildMasterConfig.Onboarding.FreeBookModalOpened },

                new InfoBox(InfoBoxType.Information, // next step: Add new users
                    new H2("TODO: Add other users to BuildMaster"),
                    new P("BuildMaster is not just your new automation superpower, it's a way for you to bring everyone involved in developing, testing, and deploying software ",
                            "together. This way, they won't need to ask for the status of a build, and can self-deploy their own releases."),
                    new P("You can also enable Active Directory and Windows Integrated Authentication on the Administration page, but we recommend configuring that later, ",
                            "once you and your team has started proving the value of CI/CD."),
                    new ActionButtonContainer(
                        new ButtonLink(Administration.Security.UsersPage.BuildUrl(), "Edit Users")
                    )
                ) { Visible = otherApplicationId != null && onlyBuiltInAdmin },
                new InfoBox(InfoBoxType.Success, // done: added users
                    new H2("✓ Add other users to BuildMaster",
                        new ActionButtonContainer(new ButtonLink(Administration.Security.UsersPage.BuildUrl(), "Edit Users")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = !onlyBuiltInAdmin },

                new InfoBox(InfoBoxType.Information, // next step: configure security
                    new H2("TODO: Configure security in BuildMaster"),
                    new P("You can create finely-grained security and access control policies in BuildMaster. This is done by giving principals (users or groups) permission to perform certain tasks.",
                            "You can scope these permissions to be environment- or application-specific."),
                    new P("For example, you can create a policy such as:", new I("The JALVORIA Developers group may Deploy to the Development environment.")),
                    new ActionButtonContainer(
                        new ButtonLink(Administration.Security.TasksPage.BuildUrl(null), "Edit Tasks")
                    )
                ) { Visible = !onlyBuiltInAdmin && anonymousHasAdminAccess },
                new InfoBox(InfoBoxType.Success, // done: edited tasks!
                    new H2("✓ Secure this instance of BuildMaster",
                        new ActionButtonContainer(new ButtonLink(Administration.Security.TasksPage.BuildUrl(null), "Edit Tasks")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = !anonymousHasAdminAccess },

                new InfoBox(InfoBoxType.Information, // next step: create new servers
                    new H2("TODO: Add other servers to BuildMaster"),
                    new P("BuildMaster deploys your applications to the servers that you configure, whether they are ",
                            "physical (bare metal), virtual, or even nonexistent (i.e. one that you will provision later using Otter). ",
                            "While it's pretty easy to connect to other servers using the Privobex Agent, PowerShell, or SSH, we don't recommend doing that ",
                            "right away, at least until you're ready to deploy."),
                    new ActionButtonContainer(
                        new ButtonLink(Infrastructure.Servers.ServerOverviewPage.BuildUrl(), "View Servers")
                    )
                ) { Visible = !anonymousHasAdminAccess && serversNotConfigured },
                new InfoBox(InfoBoxType.Success, // done: added some servers!
                    new H2("✓ Add other servers to BuildMaster",
                        new ActionButtonContainer(new ButtonLink(Infrastructure.Servers.ServerOverviewPage.BuildUrl(), "View Servers")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = !serversNotConfigured },

                new InfoBox(InfoBoxType.Information, // next step: more applications
                    new H2("TODO: Add more applications to BuildMaster (Last Step!)"),
                    new P("Now that you've gotten your proof-of-concept application configured and added some servers to BuildMaster, just rinse and repeat. ",
                            "We'll be standing by in support to help."),
                    new ActionButtonContainer(
                        new ButtonLink(AllApplicationsPage.BuildUrl(), "View Applications")
                    )
                ) { Visible = !serversNotConfigured && applications.Count <= 2 },

                new InfoBox(InfoBoxType.Success, // done: create apps
                    new H2("✓ Create More Applications",
                        new ActionButtonContainer(new ButtonLink(AllApplicationsPage.BuildUrl(), "View Applications")) { Style = "float: right;margin-top:-6px;" }
                )) { Visible = applications.Count >= 3 },

                new P(new I("These getting started steps will automatically be hidden once you've completed the last of six steps, or you can go to ", new A(Administration.AllSettingsPage.BuildUrl() + "#Onboarding.HideGettingStartedOnHomePage", "Admin > All Settings"), " to show or hide this guide completely. You can also ", new ActionHyperLink(ActionHandlerDirective.Create(ResetOnboarding), "reset the checkboxes") { RefreshOnClose = true }, " on some of the steps you've completed if you'd like."))
            );

            // The caller places this beside the two-column body.
            return control;
        }

        /// <summary>
        /// Shows the improvement-program invitation only when CeipEnabled is 0, there is more than
        /// one application, and the current user may manage configuration. Otherwise it returns an
        /// empty container. Nothing is awaited, so the result is wrapped with Task.FromResult.
        /// </summary>
        private Task<SimpleVirtualCompositeControl> CreateTopPanel(Context db)
        {
            var apps = ApplicationCache.GetApplications(false);

            var control = new SimpleVirtualCompositeControl();
			// Count > 1 means at least two applications must exist before the invitation appears.
			if(BuildMasterConfig.Diagnostics.CeipEnabled == 0 && apps.Count > 1)
			{
	            // Users who cannot change configuration are never shown the box, because they
	            // could not act on it.
	            if(WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageConfig))
				{
		            control.Controls.Add(new InfoBox(InfoBoxType.Success,
		                new H2("Help us Improve BuildMaster!"),
		                new P("Our software products are driven by our users. We rely on your feedback to not only improve quality, reliability, and performance, but to understand the features you are actually using (and how you're using them) so we can build better software for you."),
		                new P("The easiest way to have your voice heard is by opting-in to our ", new A("https://vendor.example/support/documentation/various/ceip/overview?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", "Customer Experience Improvement Program (CEIP)") { Target = "_blank" }, "."),
		                new ActionButtonContainer(
		                    new ButtonLink(Administration.ErrorLogs.CeipPage.BuildUrl(), "Learn More...") { Class = "button solid green" }
		                )
		            ));
				}
			}

			// May be empty; the caller adds it either way.
			return Task.FromResult(control);
        }
        /// <summary>
        /// Called only from the GetActiveReleases callback, so it takes the Context that callback
        /// opens. It drops releases that have no furthest pipeline stage and releases the user may
        /// not view, then sorts them by latest promotion, newest first.
        /// </summary>
        private static async Task<ISimpleControl> CreateActiveReleasesContents(Context db)
        {
            var releases = (await db.Releases_GetReleasesAsync(null, ReleaseStatus.Active))
                .Where(r => r.Furthest_PipelineStage_Name != null)
                .Where(r => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewRelease, applicationId: r.Application_Id))
                .OrderByDescending(r => r.Latest_Promoted_Date)
                .ToList();

            // An empty list becomes a single message instead of an empty table.
            if (!releases.Any())
                return new P("There are no active releases.");

            // Looks up each release's pipeline. Two release links with opposite Visible conditions
            // ensure exactly one renders: plain when the pipeline has no color, or a colored block
            // when it has one. Text color is chosen against that color, with white used as the
            // fallback input.
            return new StyledTable(
                from r in releases
                let p = PipelineCache.GetPipeline(r.Application_Id, r.Pipeline_Name)
                select new StyledTableRow(
                    new A(Applications.ApplicationOverviewPage.BuildUrl(r.Application_Id), r.Application_Name),
                    new StyledTableCell(
                        new A(Releases.ReleaseOverviewPage.BuildUrl(r.Application_Id, r.Release_Id), r.Release_Name) { Visible = string.IsNullOrWhiteSpace(p.Pipeline?.Color) },
                        new A(Releases.ReleaseOverviewPage.BuildUrl(r.Application_Id, r.Release_Id), r.Release_Name) { Visible = !string.IsNullOrWhiteSpace(p.Pipeline?.Color), Class = "pipeline-block", Attributes = { { "title", r.Pipeline_Name } }, Style = "background-color: " + p.Pipeline?.Color + "; color: " + WUtil.GetContrastingTextColor(p.Pipeline?.Color ?? "#ffffff") }
                    ),
                    new InfoBlock(new A(Applications.Builds.BuildOverviewPage.BuildUrl(r.Application_Id, r.Latest_Build_Id.Value), r.Latest_Promotion_PipelineStage_Name + " (Bld " + r.Latest_Build_Number + ", " + ((DateTime?)r.Latest_Promoted_Date).FormatUtcDateTime() + ")"))
                    {
                        // A failed promotion shows as Error, a completed one as Success, and any
                        // other status as Information.
                        BlockType = r.Latest_PromotionStatus_Name == PromotionStatus.Failed ? InfoBlockType.Error : (r.Latest_PromotionStatus_Name == PromotionStatus.Completed ? InfoBlockType.Success : InfoBlockType.Information),
                        Solid = false
                    }
                )
            );
        }
        /// <summary>
        /// Help links are always added. The news container is added only when an RSS URL is
        /// configured.
        /// </summary>
        private Div CreateRightPanel()
        {
            var container = new Div();
            container.Controls.Add(
                new TitledContainer("BuildMaster Help & Support",
                    new Ul(
                        new Li(new A("https://vendor.example/support?utm_source=buildmaster&utm_medium=product&utm_content=helpsupport&utm_campaign=buildmaster61", "Support Portal") { Target = "_blank" }),
                        new Li(new A("https://vendor.example/support/documentation?utm_source=buildmaster&utm_medium=product&utm_content=helpsupport&utm_campaign=buildmaster61", "Documentation") { Target = "_blank" }),
                        new Li(new A("https://vendor.example/support/slack?utm_source=buildmaster&utm_medium=product&utm_content=helpsupport&utm_campaign=buildmaster61", "Slack Workspace") { Target = "_blank" }),
                        new Li(new A("https://vendor.example/support/questions?utm_source=buildmaster&utm_medium=product&utm_content=helpsupport&utm_campaign=buildmaster61", "Q &  A Site") { Target = "_blank" }),
                        new Li(new A("https://vendor.example/support/tutorials?utm_source=buildmaster&utm_medium=product&utm_content=helpsupport&utm_campaign=buildmaster61", "Tutorials") { Target = "_blank" }),
                        new Li(new A("https://vendor.example/support/ticket?utm_source=buildmaster&utm_medium=product&utm_content=helpsupport&utm_campaign=buildmaster61", "Create Support Ticket") { Target = "_blank" })
                    )
                )
            );

            // Resolved before the URL check below, so the empty literal is never actually added.
            ISimpleControl rss;
            if (string.IsNullOrEmpty(BuildMasterConfig.ServiceUrls.PrivobexNewsRss))
            {
                rss = new LiteralHtml();
            }
            else
            {
                // saves refetching
                var content = this.Context.Cache[this.GetType().FullName + "::RssContent"] as string;
                if (content != null)
                {
                    rss = new LiteralHtml(content, false);
                }
                else
                {
                    // On a cache miss, the feed is fetched after the page loads instead of during
                    // rendering.
                    rss = new AjaxDelegateRenderer(GetLatestNews);
                }
            }
            // Same test as above; with no URL the right panel holds only the help links.
            if (!string.IsNullOrEmpty(BuildMasterConfig.ServiceUrls.PrivobexNewsRss))
            {
                container.Controls.Add(new TitledContainer("Latest News from Privobex's Blog", rss));
            }

            return container;
        }
        /// <summary>
        /// Downloads the feed synchronously and parses it as XML. Any download, parse or conversion
        /// error propagates to GetLatestNews, which turns it into a warning.
        /// </summary>
        private static ISimpleControl CreateLatestNewsControlFromRss()
        {
            var url = BuildMasterConfig.ServiceUrls.PrivobexNewsRss;
            var wc = new WebClient();
            var blogStr = wc.DownloadString(new Uri(url));

            var blogXml = XDocument.Parse(blogStr);
            // Takes at most the first 10 item elements, then buckets them by age. Buckets are
            // tested top to bottom, so an item lands in the first one whose lower bound it meets.
            // For example, an item two days old fails the Today and Yesterday bounds and lands in
            // The Past Week. Groups appear in the order their first item occurs in the feed.
            return new Ul(
                from i in blogXml.Descendants("item").Take(10)
                select new
                {
                    // The explicit XElement-to-DateTime cast throws when pubDate is missing, which
                    // fails the whole list.
                    PublishDate = (DateTime)i.Element("pubDate"),
                    Title = (string)i.Element("title"),
                    Link = (string)i.Element("link") + "?utm_source=buildmaster&utm_medium=latestnews&utm_campaign=bminternal62"
                } into item
                group item by (item.PublishDate >= DateTime.Today ? "Today"
                    : item.PublishDate >= DateTime.Today.AddDays(-1) ? "Yesterday"
                    : item.PublishDate >= DateTime.Today.AddDays(-7) ? "The Past Week"
                    : item.PublishDate >= DateTime.Today.AddMonths(-1) ? "The Past Month"
                    : "Older") into c
                select new
                {
                    // The bucket label becomes each group's heading, with its links listed
                    // underneath.
                    category = c.Key,
                    items = from i in c
                            select new
                            {
                                text = i.Title,
                                url = i.Link
                            }
                } into c
                select new Li(
                    new H4(c.category),
                    new Ul(
                        from i in c.items
                        select new Li(
                            new A(i.url, i.text) { Target = "_blank" }
                        )
                    )
                )
            );
        }
        /// <summary>
        /// Only the current-deployments list and the recent-deployments list are loaded now; active
        /// releases come later through GetActiveReleases.
        /// </summary>
        private async Task<Div> CreateLeftPanel(Context db)
        {
            var container = new Div();

            // Keeps in-progress executions the user may deploy for that environment and
            // application, newest start first.
            var executions = (await db.Builds_GetExecutionsInProgressAsync())
                .Where(e => WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployToEnv, environmentId: e.Environment_Id, applicationId: e.Application_Id))
                .OrderByDescending(e => e.ExecutionStart_Date)
                .ToList();
            // Asks for 10 deployments, then drops unpermitted and unfinished ones. The list can
            // therefore show fewer than 10 even when more exist.
            var recent = (await db.Builds_GetRecentDeploymentsAsync(10))
                .Where(e => WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployToEnv, applicationId: e.Application_Id, environmentId: e.Environment_Id))
                .Where(e => e.ExecutionEnded_Date != null)
                .OrderByDescending(e => e.ExecutionEnded_Date)
                .ToList();

            // Each empty-list message is shown only when its list is empty.
            container.Controls.Add(
                new TitledContainer("Current Deployments",
                    executions.Select(e => RenderExecutionInBanner(e)),
                    new P("There are no current deployments.") { Visible = !executions.Any() }
                ),

                new TitledContainer("Recent Deployments",
                    recent.Select(e => RenderExecutionInBanner(e)),
                    new P("There are no recent deployments.") { Visible = !recent.Any() }
                ),

                new TitledContainer("Active Releases",
                    new AjaxDelegateRenderer(GetActiveReleases)
                )
            );

            return container;
        }

        /// <summary>
        /// Sends a HEAD request. On success it writes nothing to the response. Any exception,
        /// including the WebException that an HTTP error status raises, is captured, and its
        /// message is shown in an error box with a link to the proxy settings.
        /// </summary>
        [AjaxMethod]
        private static async Task CheckForInternet(HttpContext context)
        {
            Exception err = null;
            var req = WebRequest.Create("https://proget.vendor.example/");
            req.Method = "HEAD";
            try
            {
                // The response is disposed immediately; only reaching the host matters.
                using (await req.GetResponseAsync())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                err = ex;
            }
            // Reached only when the request threw; err is always set here.
            new InfoBox(InfoBoxType.Error,
                new H2("Error accessing GitHub.com / Vendor.example"),
                new P("While outside internet access isn't required to use BuildMaster, we strongly recommend enabling it while you're just getting started. ",
                    "The built-in tutorial (below) and the application templates we've built use vendor.example and github.com to show you how to make the most ",
                    "out of BuildMaster."),
                new P("The specific error message was: ", new I(err?.Message), ". This is typically caused by default proxy settings."),
                new ActionButtonContainer(
                    new OpenModalButtonLink(Administration.ProxyConfigurationPage.BuildUrl(), "Edit Proxy Settings") { RefreshOnClose = true })
            ).WriteHtml(new SlimHtmlTextWriter(context.Response.Output));
        }

        /// <summary>
        /// Opens its own Context because it runs in a separate request, after the page's Context
        /// has been disposed. Any failure is written as an error box instead of the table.
        /// </summary>
        [AjaxMethod]
        private static async Task GetActiveReleases(HttpContext context)
        {
            try
            {
                using (var db = new Context())
                {
                    var control = await CreateActiveReleasesContents(db);
                    control.WriteHtml(new SlimHtmlTextWriter(context.Response.Output));
                }
            }
            catch (Exception ex)
            {
                InfoBox.Error("Error: " + ex.Message).WriteHtml(new SlimHtmlTextWriter(context.Response.Output));
            }
        }
        /// <summary>
        /// Renders the feed to HTML and stores it with a 60-minute absolute expiry and no sliding
        /// expiration. CreateRightPanel then serves it without refetching. On failure nothing is
        /// cached, so the next page load tries again and a warning naming the feed URL is written
        /// instead.
        /// </summary>
        [AjaxMethod]
        private static void GetLatestNews(HttpContext context)
        {
            try
            {
                var content = CreateLatestNewsControlFromRss().ToString();
                // Cache.Add leaves an existing entry in place, so a concurrent fetch does not
                // replace an already cached copy.
                context.Cache.Add(typeof(BuildMasterOverviewPage).FullName + "::RssContent", content, null, DateTime.UtcNow.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                context.Response.Write(content);
            }
            catch (Exception ex)
            {
                context.Response.Write(InfoBox.Warning("Unable to connect to ", new A(BuildMasterConfig.ServiceUrls.PrivobexNewsRss, BuildMasterConfig.ServiceUrls.PrivobexNewsRss), ": " + ex.Message));
            }
        }

        /// <summary>
        /// Triggered by the "reset the checkboxes" link. It shows the guide again and clears the
        /// settings-based steps. With the tutorial name null, every application counts as "other",
        /// so the tutorial id becomes null and the welcome boxes return. The user, security, server
        /// and application steps come from live data and are not touched here.
        /// </summary>
        [AjaxMethod]
        private static void ResetOnboarding()
        {
            BuildMasterConfig.Onboarding.HideGettingStartedOnHomePage = false;

            BuildMasterConfig.Onboarding.TutorialApplicationName = null;
            BuildMasterConfig.Onboarding.FreeBookModalOpened = false;
            BuildMasterConfig.Onboarding.OnboardingComplete = false;
        }

        /// <summary>
        /// Maps an execution to a colored link. While executing, a canceled run is Error and any
        /// other is Standardization. Once stopped, Normal is Success, Error is Error, Warning is
        /// Warning, and anything else is Neutral.
        /// </summary>
        internal static ISimpleControl RenderExecutionInBanner(PipelineStageTargetExecutions_Extended e)
        {
            var type = e.ExecutionRunState_Code == ExecutionRunState.Executing
                ? (e.CanceledOn_Date != null ? InfoBlockType.Error : InfoBlockType.Standardization)
                : (
                    e.ExecutionStatus_Code == ExecutionStatus.Normal ? InfoBlockType.Success :
                    (e.ExecutionStatus_Code == ExecutionStatus.Error ? InfoBlockType.Error :
                    (e.ExecutionStatus_Code == ExecutionStatus.Warning ? InfoBlockType.Warning : InfoBlockType.Neutral))
                );

            // Completed runs link to the build overview and all others to the live execution page.
            // The " to <stage>" text is added only when the execution has an environment.
            var anchor = new A
            {
                Href = e.ExecutionRunState_Code == ExecutionRunState.Completed
                    ? Applications.Builds.BuildOverviewPage.BuildUrl(e)
                    : Executions.ExecutionInProgressPage.BuildUrl(e.Execution_Id),

                InnerText = e.Environment_Id != null
                                ? e.Application_Name + " " + e.Release_Name + " Build " + e.Build_Number + " to " + e.PipelineStage_Name + " (" + ((DateTime?)e.ExecutionStart_Date).FormatUtcDateTime() + ")"
                                : e.Application_Name + " " + e.Release_Name + " Build " + e.Build_Number + " (" + ((DateTime?)e.ExecutionStart_Date).FormatUtcDateTime() + ")"

            };

            // Wrapped in a paragraph so each execution sits on its own line in the list.
            return new P(new InfoBlock(anchor) { BlockType = type, Solid = false });
        }
    }
}
