/*
 * Builds an application's overview page and, through a separate AJAX endpoint, renders any active
 * releases beyond the first five. Page construction reads at most six active releases, and the
 * sixth only signals that more exist. It is dropped, and a deferred renderer is added that later
 * calls RenderAdditionalActiveReleases with the application id in the query string; that method
 * skips the five already shown. Each release becomes a ReleaseOverview card, assembled from nested
 * controls that each read one part of a ReleaseModel: issues, change scripts, variables, notes and
 * builds. If the application has no releases at all and a quick-settings template is configured,
 * the page redirects to setup instead of rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using ExecutionStatus = Privobex.BuildMaster.Data.Domains.ExecutionStatus;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    /// <summary>
    /// The page answers at the "/overview" path and requires the ViewApplication task before it is
    /// built.
    /// </summary>
    [CanonicalUrl("/overview")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewApplication)]
    [ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.Overview)]
    internal sealed class ApplicationOverviewPage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// Holds at most five releases once CreateChildControlsAsync has run, because a sixth
        /// result is removed there after it has served as a "more exist" flag.
        /// </summary>
        private IList<Releases_Slim> firstSixActiveReleases;

        /// <summary>
        /// Hides the base member of the same name with an ApplicationId-typed property; every query
        /// and URL on this page reads this one.
        /// </summary>
        public new ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Delegates to the generic base builder so the URL follows this page's canonical path.
        /// </summary>
        public static string BuildUrl(int applicationId) => BuildUrlBase<ApplicationOverviewPage>(applicationId);

        protected async override Task CreateChildControlsAsync()
        {
            using (var db = new Context())
            {
                // Asks for six rather than five so that a full result (Count == 6) proves there
                // are more than five active releases without counting them all.
                this.firstSixActiveReleases = await db.Releases_GetReleasesSlimAsync(this.ApplicationId, ReleaseStatus.Active, 6);

                // redirect to the new model if there are no releases and this is the first time being configured
                if (!(await db.Releases_GetReleasesSlimAsync(this.ApplicationId, null, 1)).Any()
                    && !string.IsNullOrWhiteSpace(ApplicationConfiguration.TryCreate(this.ApplicationId)?.QuickSettingsTemplateName))
                {
                    // Only applications with no releases in any status and a non-blank template
                    // name are sent to setup; the return stops any controls from being built after
                    // the redirect.
                    this.Context.Response.Redirect(Settings.ApplicationSetupPage.BuildUrl(this.ApplicationId));
                    return;
                }

                // The name and description come from the application cache, not from the open
                // database context.
                var application = ApplicationCache.GetApplication(this.ApplicationId);
                // The title is only assigned after the redirect check, so a redirected request
                // never sets it.
                this.Title = application.Application_Name;

                // Stays empty unless there are more than five active releases, so adding it to the
                // titled container costs nothing in the common case.
                var activeReleasesContainer = new SimpleVirtualCompositeControl();

                // Exactly six results means at least six exist; with five or fewer, nothing is
                // deferred.
                if (this.firstSixActiveReleases.Count == 6)
                {
                    // The renderer carries the numeric application id as "appId", which
                    // RenderAdditionalActiveReleases parses back into an int.
                    activeReleasesContainer.Controls.Add(
                        new AjaxDelegateRenderer(RenderAdditionalActiveReleases) { QueryStringArguments = { { "appId", this.ApplicationId.Id.ToString() } } });
                    // Removing index 5 leaves releases 0 to 4 inline, matching the Skip(5) in the
                    // AJAX method; e.g. eight active releases show five here and three load later.
                    this.firstSixActiveReleases.RemoveAt(5);
                }

                // Main content order: banner, rendered Markdown description, inactive warning,
                // active releases, up to five deployed releases, then the empty-state message.
                this.MainContent.Add(
                    new BuildMasterBanner(this.ApplicationId, application.Application_Name + " Overview"),
                    new ContentContainer(
                        new Div(new LiteralHtml(MarkdownTextInput.ConvertToHtml(application.Application_Description))),
                        new InfoBox(
                            new P("This application is currently inactive and preserved for historical purposes. ", "It will not appear in any lists or reports throughout BuildMaster."),
                            new P("To re-enable it, visit the ", new A(AdvancedApplicationSettingsPage.BuildUrl(this.ApplicationId), "Advanced Settings"), " page.") { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditApplication, application: this.ApplicationId) })
                        {
                            // Shown only for inactive applications; its second paragraph, which
                            // links to Advanced Settings, appears only to users who may edit the
                            // application.
                            BoxType = InfoBoxType.CriticalError,
                            Visible = !application.Active_Indicator
                        },
                        new TitledContainer(
                            new TitledContainerHeading(
                                "Active Releases",
                                new ActionButtonContainer(
                                    new ModalHyperLink()
                                    {
                                        Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId.Id, null, null),
                                        InnerText = "create",
                                        Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageReleases, application: this.ApplicationId)
                                    })
                            ),
                            this.firstSixActiveReleases.Select(r => new ReleaseOverview(new ReleaseModel(r, db))),
                            activeReleasesContainer
                        )
                        {
                            // hide the entire area if there are no active releases, include the 'no releases' message below
                            Visible = this.firstSixActiveReleases.Count > 0
                        },
                        new ReleaseList
                        {
                            Count = 5,
                            ReleaseStatus = ReleaseStatus.Deployed,
                            ApplicationId = this.ApplicationId
                        },
                        new InfoBox(
                            new P("There are currently no active releases. ", new A(ListReleasesPage.BuildUrl(this.ApplicationId, null, null), "Show all releases"), " or ", new ModalHyperLink(CreateOrEditReleasePage.BuildUrl(this.ApplicationId.Id, null, null), "create a new release"), "."),
                            new ActionButtonContainer(new OpenModalButtonLink(CreateOrEditReleasePage.BuildUrl(this.ApplicationId.Id, null, null), "Create Release"))
                            {
                                // Only the button container is permission-gated; the paragraph's
                                // "create a new release" link stays visible to every viewer.
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageReleases, application: this.ApplicationId)
                            }
                        )
                        {
                            // Mirrors the titled container's condition, so exactly one of the two
                            // is visible.
                            BoxType = InfoBoxType.Information,
                            Visible = this.firstSixActiveReleases.Count == 0
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Invoked through the AjaxDelegateRenderer added above; it has no page instance and
        /// receives everything it needs from the query string.
        /// </summary>
        [AjaxMethod]
        private static async Task RenderAdditionalActiveReleases(HttpContext context)
        {
            using (var db = new Context())
            {
                // int.Parse throws if "appId" is missing or not numeric; here all active releases
                // are fetched with no limit.
                var releases = await db.Releases_GetReleasesSlimAsync(int.Parse(context.Request.QueryString["appId"]), ReleaseStatus.Active);

                // Writes the extra cards straight to the response output, skipping the five
                // already rendered inline; if five or fewer exist, the output is empty.
                new SimpleVirtualCompositeControl(
                    from r in releases.Skip(5).ToList()
                    select new ReleaseOverview(new ReleaseModel(r, db))
                ).WriteHtml(new SlimHtmlTextWriter(context.Response.Output));
            }
        }

        /// <summary>
        /// One card per release, built entirely in the constructor from the supplied model:
        /// heading, issue bar, stage timeline, change scripts, a two-column block of deployables or
        /// variables and notes, and then recent builds.
        /// </summary>
        private sealed class ReleaseOverview : Div
        {
            private readonly ReleaseModel model;

            public ReleaseOverview(ReleaseModel model)
            {
                this.model = model;
                this.IsIdRequired = false;

                this.Class = "release-overview";

                // Counts issues once, so the bar bands and the summary text below agree.
                var issues = new IssueProgress(this.model);

                this.Controls.Add(
                    new H2(
                        new A(
                            new Div(
                                new Span(this.model.Release.Release_Name) { Class = "name" },
                                new PipelineHyperlink(this.model.PipelineLoadResults, this.model.Release.Application_Id)
                            )
                        )
                        {
                            Href = ReleaseOverviewPage.BuildUrl((int?)this.model.Release.Application_Id, this.model.Release.Release_Id)
                        }
                    )
                    {
                        Class = "heading"
                    },
                    new Div(
                        new MiniProgressBar(
                            new A(IssuesOverviewPage.BuildUrl((int?)this.model.Release.Application_Id, this.model.Release.Release_Number), issues.Summary)
                        )
                        {
                            // Closed band first, then open; because of integer division the two
                            // percentages can sum to less than 100.
                            Bands =
                            {
                                new MiniProgressBarBand(issues.ClosedPercent, "#499E8D"),
                                new MiniProgressBarBand(issues.OpenPercent, "#EE9D66")
                            }
                        }
                    )
                    {
                        Class = "issues-container"
                    },
                    new SimpleControlHost(new ReleaseStagesTimeline(this.model)),
                    new DatabaseChangeScripts(this.model)
                );

                // Deployables, if any, come before variables in the left column; notes take the
                // right column.
                var leftColumn = new Div();
                var rightColumn = new Div();
                this.Controls.Add(new TwoColumnContainer(leftColumn, rightColumn));
                // The deployables list is skipped entirely when the application defines none, so
                // there is no empty heading.
                if (this.model.ApplicationModel.Deployables.Count > 0)
                {
                    leftColumn.Controls.Add(
                        new H3("Deployables"),
                        new ReleaseDeployablesList
                        {
                            ApplicationId = this.model.Release.Application_Id,
                            ReleaseNumber = this.model.Release.Release_Number
                        }
                    );
                }
                // Collapses duplicate names regardless of case, keeping the lowest precedence;
                // since every precedence is 0 and OrderBy is stable, the first entry wins, e.g.
                // "Ver"=1 then "ver"=2 leaves $Ver = 1.
                var combinedVariables = (from v in this.model.Variables
                                         select new CombinedVariable(v))
                                        .GroupBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
                                        .Select(g => g.OrderBy(v => v.Precedence).FirstOrDefault())
                                        .ToList();
                // The list is always added; for zero variables it is empty and the paragraph below
                // explains why.
                leftColumn.Controls.Add(
                    new H3("Variables"),
                    new Ul(
                        from v in combinedVariables
                        select new Li(
                            new Span("$" + v.Name) { Class = "name" },
                            "=",
                            v.Value
                        )
                    )
                    {
                        Class = "variables-list"
                    }
                );

                // Appended after the empty list, so the heading stays and the message follows it.
                if (combinedVariables.Count == 0)
                {
                    leftColumn.Controls.Add(
                        new P("No variables have been configured.")
                    );
                }

                // ReleaseNotes supplies its own empty-state message, so no check is needed here.
                rightColumn.Controls.Add(
                    new H3("Release Notes"),
                    new ReleaseNotes(this.model)
                );

                this.Controls.Add(
                    new H3("Latest 5 Builds"),
                    new BuildHistory(this.model)
                );
            }

            /// <summary>
            /// Renders a horizontal rule followed by a one-item list with the release's
            /// change-script count.
            /// </summary>
            private sealed class DatabaseChangeScripts : Div
            {
                public DatabaseChangeScripts(ReleaseModel model)
                {
                    this.IsIdRequired = false;
                    this.Class = "changes";

                    // Only the count is used; the scripts themselves are not listed.
                    int c = model.DatabaseChangeScripts.Count;

                    this.Controls.Add(
                        new Element("hr"),
                        new Ul(
                            Format("Database Change Script", c, true)
                        )
                    );
                }

                /// <summary>
                /// Pluralises by count: 1 gives "1 Database Change Script"; 0 gives "0 Database
                /// Change Scripts" with class "zero"; 3 gives "3 Database Change Scripts" with an
                /// empty class. A false show returns a hidden item.
                /// </summary>
                private static Li Format(string text, int count, bool show = true)
                {
                    if (!show)
                        return new Li { Visible = false };
                    else if (count == 1)
                        return new Li(count + " " + text);
                    else
                        return new Li(count + " " + text + "s") { Class = count == 0 ? "zero" : string.Empty };
                }
            }

            /// <summary>
            /// Lists each note with its sequence number, author, optional build and times.
            /// </summary>
            private sealed class ReleaseNotes : Ul
            {
                public ReleaseNotes(ReleaseModel model)
                {
                    var r = model.ReleaseNotes;

                    this.Class = "release-notes";

                    foreach (var n in r)
                    {
                        // The build suffix appears only when Build_Number is non-null, and the
                        // "(edited …)" suffix only when the modified date differs from the created
                        // date; null note text renders as empty.
                        this.Controls.Add(
                            new Li(
                                new Span("#" + n.ReleaseNote_Sequence) { Class = "number" },
                                new Div(
                                    new B(
                                        n.CreatedBy_User_Name,
                                        (n.Build_Number != null ? " (Build " + n.Build_Number + ")" : string.Empty)
                                    ),
                                    ": ",
                                    n.Notes_Text ?? string.Empty
                                ),
                                new Div(
                                    "Added " + WUtil.FormatFriendlyUserActionTime(n.CreatedBy_User_Name, n.CreatedOn_Date, DateTimeFormat.FriendlyPhrase),
                                    n.ModifiedOn_Date != n.CreatedOn_Date ? " (edited " + WUtil.FormatFriendlyUserActionTime(n.ModifiedBy_User_Name, n.ModifiedOn_Date, DateTimeFormat.FriendlyPhrase) + ")" : string.Empty
                                ) { Class = "by" }
                            )
                        );
                    }

                    // The message is a paragraph placed inside the list element itself.
                    if (r.Count == 0)
                    {
                        this.Controls.Add(
                            new P("No release notes have been added.")
                        );
                    }
                }
            }

            /// <summary>
            /// Flattens a release variable into a display name and value, with a precedence used to
            /// choose among same-named entries.
            /// </summary>
            private sealed class CombinedVariable
            {
                public CombinedVariable(ReleaseVariables v)
                {
                    this.Name = v.Variable_Name;
                    // Sensitive values are masked instead of decoded; a null value becomes an
                    // empty byte array, which decodes to an empty string.
                    this.Value = v.Sensitive_Indicator ? "XXXXX" : PrivobexLib.UTF8Encoding.GetString(v.Variable_Value ?? new byte[0]);
                    this.Precedence = 0;
                }

                public string Name { get; }
                public string Value { get; }
                public int Precedence { get; }
            }

            /// <summary>
            /// Tallies a release's issues into closed and open counts, with percentages and a
            /// summary line derived from them.
            /// </summary>
            private sealed class IssueProgress
            {
                public IssueProgress(ReleaseModel release)
                {
                    foreach (var issue in release.Issues)
                    {
                        // The cast requires Closed_Indicator to hold a value; each issue goes into
                        // exactly one tally.
                        if ((bool)issue.Closed_Indicator)
                            this.Closed++;
                        else
                            this.Open++;
                    }
                }

                public int Total => this.Closed + this.Open;
                public int Closed { get; }
                public int Open { get; }

                /// <summary>
                /// Integer division truncates: 1 closed of 3 gives 33, and 2 open of 3 gives 66.
                /// The zero-total guard avoids dividing by zero.
                /// </summary>
                public int ClosedPercent => this.Total == 0 ? 0 : this.Closed * 100 / this.Total;
                public int OpenPercent => this.Total == 0 ? 0 : this.Open * 100 / this.Total;

                /// <summary>
                /// For example, 4 closed of 10 gives "4/10 issues closed".
                /// </summary>
                public string Summary => this.Total == 0 ? "No issues" : string.Format("{0}/{1} issues closed", this.Closed, this.Total);
            }

            /// <summary>
            /// Renders the model's latest builds as a table, with a link, build status, latest
            /// stage, latest execution and a deployments link for each.
            /// </summary>
            private sealed class BuildHistory : Div
            {
                public BuildHistory(ReleaseModel model)
                {
                    this.IsIdRequired = true;

                    var latestBuilds = model.LatestBuilds;

                    // With no builds, a plain message replaces the table.
                    if (latestBuilds.Count > 0)
                    {
                        var table = new StyledTable();

                        foreach (var build in latestBuilds)
                        {
                            var row = new StyledTableRow();

                            row.AddCell(
                                new A(
                                    BuildOverviewPage.BuildUrl(build),
                                    build.Release_Name + " #" + build.Build_Number
                                )
                            );

                            // The status text is shown as is, and its colour comes from
                            // GetBlockTypeFromBuildStatus.
                            row.AddCell(new InfoBlock(build.BuildStatus_Name) { Solid = false, BlockType = this.GetBlockTypeFromBuildStatus(build.BuildStatus_Name) });

                            // The object cast lets ?? pick between a string and a control, so a
                            // missing stage shows an italic "(none)".
                            row.AddCell((object)build.Latest_PipelineStage_Name ?? new I("(none)"));

                            // Only builds that have an execution get a dated, linked, coloured
                            // block; the others get "(none)".
                            if (build.Latest_Execution_Id != null)
                            {
                                row.AddCell(
                                    new InfoBlock(
                                        new A(
                                            ExecutionDetailsPage.BuildUrl(build.Latest_Execution_Id.GetValueOrDefault()),
                                            WUtil.FormatUtcDateTime(build.Latest_Promotion_Date, DateTimeFormat.DateAndTime))
                                    )
                                    {
                                        Solid = false,
                                        BlockType = this.GetBlockTypeFromConflatedExecutionStatus(build)
                                    }
                                );
                            }
                            else
                            {
                                row.AddCell(new I("(none)"));
                            }

                            // The deployments link is secured by the ManageExecutions task for the
                            // build's application.
                            row.AddCell(
                                new ActionButtonContainer(
                                    new A(
                                        ExecutionHistoryPage.BuildUrl(build.Application_Id, build.Release_Number, build.Build_Number),
                                        "view deployments"
                                    ).ToSecuredLink(
                                        BuildMasterSecuredTask.ManageExecutions,
                                        applicationId: build.Application_Id
                                    )
                                )
                            );

                            table.Rows.Add(row);
                        }

                        this.Controls.Add(table);
                    }
                    else
                    {
                        this.Controls.Add(new P("There are no builds to display."));
                    }
                }

                /// <summary>
                /// Run state is checked before outcome: a missing or Pending run state gives
                /// Pending, and Executing gives InProgress whatever the status code. Only after
                /// that do Normal, Warning and Error map to Good, Warning and Error; anything else
                /// is Unknown.
                /// </summary>
                private InfoBlockType GetBlockTypeFromConflatedExecutionStatus(Builds_Extended build)
                {
                    if (build.Latest_Execution_RunState_Code == null)
                        return InfoBlockType.Pending;
                    else if (build.Latest_Execution_RunState_Code == ExecutionRunState.Pending)
                        return InfoBlockType.Pending;
                    else if (build.Latest_Execution_RunState_Code == ExecutionRunState.Executing)
                        return InfoBlockType.InProgress;
                    else if (build.Latest_Execution_Status_Code == ExecutionStatus.Normal)
                        return InfoBlockType.Good;
                    else if (build.Latest_Execution_Status_Code == ExecutionStatus.Warning)
                        return InfoBlockType.Warning;
                    else if (build.Latest_Execution_Status_Code == ExecutionStatus.Error)
                        return InfoBlockType.Error;
                    else
                        return InfoBlockType.Unknown;
                }

                /// <summary>
                /// Maps the build status name to a colour: Active is Pending, Deployed is Good,
                /// Rejected is Error; any other string, including null, is Unknown.
                /// </summary>
                private InfoBlockType GetBlockTypeFromBuildStatus(string status)
                {
                    if (status == BuildStatus.Active)
                        return InfoBlockType.Pending;
                    else if (status == BuildStatus.Deployed)
                        return InfoBlockType.Good;
                    else if (status == BuildStatus.Rejected)
                        return InfoBlockType.Error;
                    else
                        return InfoBlockType.Unknown;
                }
            }
        }
    }
}
