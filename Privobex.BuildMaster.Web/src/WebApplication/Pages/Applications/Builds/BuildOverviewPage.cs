/*
 * Renders the overview page for one build from a single lazily loaded BuildModel, keyed by the
 * BuildId query-string argument. CreateChildControlsAsync fills ten placeholder Divs through the
 * Create* methods in a fixed order, registers them together in the head, and arranges them in a
 * two-column layout with action buttons that depend on build status and permissions. Nested
 * controls hold the parts with their own logic: a pipeline timeline that picks per-stage icons and
 * deploy or force links, a variables table, and package and container lists. Those lists expose
 * AJAX handlers that check privileges before they change or delete records. The artifact container
 * and the execution block-type mapping are internal static and take their data from parameters
 * rather than from page state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Pipelines;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds.Promotions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Data;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ExecutionStatus = Privobex.BuildMaster.Data.Domains.ExecutionStatus;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    /// <summary>
    /// Every section reads the lazy model. The first read, from any section or from the
    /// ApplicationId used for security, fixes the model to the BuildId value at that moment.
    /// </summary>
    [Privobex.Web.PageFree.CanonicalUrl("/builds/build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationAccess)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    internal sealed class BuildOverviewPage : BuildMasterSimplePage, ISecuredByApplication, IApplicationHandler
    {
        /// <summary>
        /// Loads the build, pipeline and related rows once per page instance, however many sections
        /// read them. The factory reads BuildId only when Value is first touched, so BuildId must
        /// already be bound from the query string by then.
        /// </summary>
        private readonly Lazy<BuildModel> getBuildModel;

        /// <summary>
        /// Bound from the query string. The Lazy factory captures this value at the first model
        /// access, so later changes do not affect the loaded model.
        /// </summary>
        [QueryStringArgument]
        public int BuildId { get; set; }

        /// <summary>
        /// Reading this for application-level security forces the model to load if nothing has
        /// loaded it yet.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getBuildModel.Value.Build.Application_Id;
        ApplicationId IApplicationHandler.ApplicationId { get; set; }

        /// <summary>
        /// Convenience overload. It wraps the build's application id and name in an ApplicationId
        /// and delegates to the two-argument form.
        /// </summary>
        public static string BuildUrl(IBuildData buildData) => BuildUrl(new ApplicationId(buildData.Application_Id, buildData.Application_Name), buildData.Build_Id);
        /// <summary>
        /// Produces the application-scoped path (for application 5 it starts with /applications/5),
        /// followed by the query string that the argument provider builds for this page type with
        /// BuildId set.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, int buildId) => $"/applications/{applicationId.Id}{HttpArgumentProvider.BuildUrl<BuildOverviewPage>(Arg(nameof(BuildId), buildId))}";

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            // Appending the product version as a query string gives the script a different URL for
            // each product version, so browsers do not reuse a cached copy from another version.
            this.IncludeClientResource(new JavascriptResource("/pages/builds/buildoverviewpage.cs.js?" + Privobex.SDK.ProductVersion));
        }

        /// <summary>
        /// Shorthands over the lazy model. Each read goes through Lazy.Value, so they are only
        /// usable once BuildId is set.
        /// </summary>
        private BuildModel model => this.getBuildModel.Value;
        private Builds_Extended build => this.getBuildModel.Value.Build;
        /// <summary>
        /// The Create* methods fill these placeholders. The same instances are passed both to the
        /// render-set registration and to the layout, so both refer to one set of controls.
        /// </summary>
        private readonly Div divReleaseAndBuildTabs = new Div();
        private readonly Div divPipelineProgress = new Div();
        private readonly Div divPreDeploymentChecks = new Div();
        private readonly Div divBuildApprovals = new Div();
        private readonly Div divBuildVariables = new Div();
        private readonly Div divArtifacts = new Div();
        private readonly Div divNotes = new Div();
        private readonly Div divBuildReports = new Div();
        private readonly Div divUnitTests = new Div();
        private readonly Div divExecutions = new Div();
        public BuildOverviewPage()
        {
            // Nothing is queried here. The model is built only when something first reads Value,
            // and null is passed as its second argument.
            this.getBuildModel = new Lazy<BuildModel>(
                () => new BuildModel(this.BuildId, null));
        }

        /// <summary>
        /// Fills every section first, then registers the sections, then places them in the layout.
        /// Only the artifacts step is awaited, because the package and container lists query
        /// asynchronously.
        /// </summary>
        protected async override Task CreateChildControlsAsync()
        {
            BuildModel model = this.getBuildModel.Value;
            var build = model.Build;

            var application = ApplicationCache.GetApplication(build.Application_Id);
            // TryCreate may yield null. The markdown block below reads appConfig?.BuildPagesText,
            // so a missing configuration passes null to ConvertToHtml.
            var appConfig = ApplicationConfiguration.TryCreate(application);

            var pipeline = model.Pipeline;

            this.Title = build.Application_Name + " " + build.Release_Name + " Build " + build.Build_Number;
            // These three modal buttons are created up front. They appear only through the two
            // ActionButtonContainers at the end, whose visibility depends on build status and
            // permissions.
            var btnRejectBuild = new OpenModalButtonLink
            {
                InnerText = "Reject Build " + build.Build_Number,
                Href = RejectBuildPage.BuildUrl(this.BuildId),
                Class = "button solid orange"
            };
            var btnPurgeBuild = new OpenModalButtonLink
            {
                InnerText = "Purge Build " + build.Build_Number,
                Href = PurgeBuildPage.BuildUrl(this.BuildId),
                Class = "button solid red"
            };
            var btnEditStatus = new OpenModalButtonLink
            {
                InnerText = "Change Build Status",
                Href = EditBuildStatusPage.BuildUrl(this.BuildId),
                Class = "button solid grey"
            };

            // The release and build tabs read the same model instance as every other section.
            this.divReleaseAndBuildTabs.Controls.Add(new SimpleControlHost(new Controls.ReleaseAndBuildTabs(this.model)));

            // Each call fills exactly one placeholder. Several of them return early and leave
            // their Div empty, for example the checks and approvals for a non-active build, but
            // the empty Div still stays in the layout.
            this.CreatePipelineProgress();
            this.CreatePreDeploymentChecks();
            this.CreateBuildApprovals();
            this.CreateBuildVariables();
            await this.CreateArtifactsAsync();
            this.CreateNotes();
            this.CreateReports();
            this.CreateUnitTests();
            this.CreateExecutions();

            // Registers the ten section Divs as one set in the head content. The arguments are the
            // same instances that are placed in MainContent below.
            this.HeadContent.Add(
                new PartialRenderSetRegistration(
                    this.divReleaseAndBuildTabs,
                    this.divPipelineProgress,
                    this.divPreDeploymentChecks,
                    this.divBuildApprovals,
                    this.divBuildVariables,
                    this.divArtifacts,
                    this.divNotes,
                    this.divBuildReports,
                    this.divUnitTests,
                    this.divExecutions
                ));

            // The banner goes into MainContent before the ContentContainer, so it renders above
            // the sections. It reads this.Title, which must already be set.
            this.AddNavigationBanner();

            // Layout order: application-level markdown text, tabs, pipeline progress, then two
            // rows of two columns (checks beside approvals and variables; notes and deployments
            // beside artifacts, tests and reports), then the action buttons.
            this.MainContent.Add(
                new ContentContainer(
                    new Div(new LiteralHtml(Controls.Layout.MarkdownTextInput.ConvertToHtml(appConfig?.BuildPagesText))),
                    this.divReleaseAndBuildTabs,
                    this.divPipelineProgress,
                    new TwoColumnContainer(
                        new Div(this.divPreDeploymentChecks),
                        new Div(this.divBuildApprovals, this.divBuildVariables)
                    ),
                    new TwoColumnContainer(
                        new Div(this.divNotes, this.divExecutions),
                        new Div(this.divArtifacts, this.divUnitTests, this.divBuildReports)
                    ),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(EditBuildPage.BuildUrl(build.Build_Id), "Edit Build"),
                        btnRejectBuild
                    )
                    {
                        // Edit and Reject appear only for an Active build when the user has
                        // BuildEditOther on this application. The next container shows Change
                        // Build Status and Purge only for a non-Active build and BuildRemove.
                        // Because the status conditions exclude each other, at most one container
                        // is visible.
                        Visible = build.BuildStatus_Name == BuildStatus.Active && WebUserContext.CanPerformTask(
                            BuildMasterSecuredTask.BuildEditOther,
                            applicationId: build.Application_Id)
                    },
                    new ActionButtonContainer(
                        btnEditStatus,
                        btnPurgeBuild
                    )
                    {
                        Visible = build.BuildStatus_Name != BuildStatus.Active && WebUserContext.CanPerformTask(
                            BuildMasterSecuredTask.BuildRemove)
                    }
                )
            );
        }

        /// <summary>
        /// Breadcrumb: a build tied to a release links back to that release's overview, while a
        /// build with no Release_Id links to the application's build list instead.
        /// </summary>
        private void AddNavigationBanner()
        {
            var banner = new ApplicationNavigationBanner(this.build.Application_Id, this.Title);

            if (this.build.Release_Id.HasValue)
                banner.Add("Release " + this.build.Release_Name, ReleaseOverviewPage.BuildUrl(this.build.Application_Id, this.build.Release_Id.Value));
            else
                banner.Add("Builds", ListBuildsPage.BuildUrl(this.build.Application_Id));

            this.MainContent.Add(banner);
        }

        /// <summary>
        /// Active builds show progress with a link to the pipeline, but only when the pipeline
        /// loaded. A failed load replaces the whole section with an error box that names the
        /// pipeline and the error. Non-active builds skip the load check and show the timeline
        /// under a Pipeline Stages heading.
        /// </summary>
        private void CreatePipelineProgress()
        {
            TitledContainerHeading heading;
            if (this.build.BuildStatus_Name == BuildStatus.Active)
            {
                if (!this.model.PipelineLoadResults.Valid)
                {
                    this.divPipelineProgress.Controls.Add(InfoBox.Error("There was an error loading the " + (this.model.PipelineLoadResults.Name) + " Pipeline: " + this.model.PipelineLoadResults.Error));
                    return;
                }

                // The pipeline link uses the id from the load results together with the build's
                // application.
                heading = new TitledContainerHeading("Pipeline Progress", new A(PipelineOverviewPage.BuildUrl(this.model.PipelineLoadResults.PipelineId, build.Application_Id), "view pipeline"));
            }
            else
            {
                heading = new TitledContainerHeading("Pipeline Stages");
            }

            this.divPipelineProgress.Controls.Add(
                new TitledContainer(
                    heading,
                    new BuildPromotionStatusTimeline(this.model)
                )
            );
        }

        /// <summary>
        /// Runs only for an Active build whose pipeline loaded. The next stage is the first
        /// pipeline stage when nothing has been promoted yet, otherwise the stage after the last
        /// promotion. When the last promotion is already at the final stage there is no next stage,
        /// and the section stays empty.
        /// </summary>
        private void CreatePreDeploymentChecks()
        {
            if (this.build.BuildStatus_Name != BuildStatus.Active || !this.model.PipelineLoadResults.Valid)
                return;

            // The last element of BuildPromotions is treated as the latest promotion.
            // lastExecutedStage may be null, either because there is no promotion or because
            // TryGetStage finds no stage for that name.
            var lastExecutedPromotion = this.model.BuildPromotions.LastOrDefault();
            var lastExecutedStage = lastExecutedPromotion == null ? null : this.model.Pipeline.TryGetStage(lastExecutedPromotion.PipelineStage_Name);
            var nextStage = lastExecutedPromotion == null ? this.model.Pipeline.Stages.FirstOrDefault() : this.model.Pipeline.TryGetNextStage(lastExecutedPromotion.PipelineStage_Name);
            if (nextStage == null)
                return;

            var tblChecks = new StyledTable();

            // Local helper that appends one non-solid InfoBlock row, holding text and styled by
            // type, to the checks table.
            void add(InfoBlockType type, string text, string details)
            {
                tblChecks.Rows.Add(
                    new StyledTableRow(
                        new InfoBlock(
                            text
                        )
                        {
                            BlockType = type,
                            Solid = false
                        }
                    )
                );
            }

            // When any deployment windows are configured, the model decides eligibility for
            // nextStage, giving a Success or Warning row. With none configured, an informational
            // row states there are no restrictions.
            if (nextStage.Gate.DeploymentWindows.Any())
            {
                var checkResults = this.model.GetDeploymentWindowStatus(nextStage);
                var verb = checkResults.IsEligible ? " " : " not ";
                // DateTime.Now is the server's local time, formatted as a short time string.
                var details = "The current time (" + DateTime.Now.ToShortTimeString() + ") is" + verb
                    + "within the deployment window: " + string.Join(", ", checkResults.Windows.Select(w => w.GetDescription()));

                if (checkResults.IsEligible)
                    add(InfoBlockType.Success, "In deployment window", details);
                else
                    add(InfoBlockType.Warning, "Not in deployment window", details);
            }
            else
            {
                add(InfoBlockType.Information, "No deployment window restrictions", "");
            }

            // Example: 2 of 3 approvals received gives a Warning row reading 2/3 manual approvals
            // received, while 3 of 3 gives Success. Only exact equality counts as Success.
            if (nextStage.Gate.HasManualApprovals)
            {
                var approvalStatus = this.model.GetApprovalStatus(nextStage);
                int received = approvalStatus.ManualApprovalsReceivedCount;
                int required = approvalStatus.ManualApprovalsRequiredCount;

                add(received == required ? InfoBlockType.Success : InfoBlockType.Warning, $"{received}/{required} manual approvals received", "");
            }
            else
            {
                add(InfoBlockType.Information, "No manual approvals are configured", "");
            }

            // Each automated check becomes its own row: Satisfied maps to Success, Unsatisfied to
            // Warning, and any other state to Information.
            if (nextStage.Gate.AutomatedChecks.HasAutomatedChecks)
            {
                var approvalStatus = this.model.GetApprovalStatus(nextStage);
                foreach (var check in approvalStatus.AutomatedChecks)
                {
                    var infoType = check.State == PromotionRequirementState.Satisfied ? InfoBlockType.Success : check.State == PromotionRequirementState.Unsatisfied ? InfoBlockType.Warning : InfoBlockType.Information;
                    tblChecks.Rows.Add(new StyledTableRow(new InfoBlock(check.Description) { BlockType = infoType, Solid = false }));
                }
            }
            else
            {
                add(InfoBlockType.Information, "No issue status, test status, or variable requirements", "");
            }

            var tooltip = new Div();

            // Which sentence shows depends on the last promoted stage's AutoPromote: true shows
            // the automatic message and false the manual one. With no promotion, lastExecutedStage
            // is null. Then null ?? false hides the first sentence, and null == false is false,
            // which hides the second, so only the checks table appears.
            this.divPreDeploymentChecks.Controls.Add(
                new TitledContainer(
                    "Pre-deployment Checks for " + nextStage.Name,
                    new Div(
                        "When all pre-deployment checks have been met, this build will ",
                        new I("automatically deploy"),
                        " to ",
                        nextStage.Name,
                        ".")
                    {
                        Visible = lastExecutedStage?.AutoPromote ?? false
                    },
                    new Div(
                        "When all pre-deployment checks have been met, this build can be ",
                        new I("manually deployed"),
                        " to ",
                        nextStage.Name,
                        ".")
                    {
                        Visible = lastExecutedStage?.AutoPromote == false
                    },
                    tblChecks
                )
            );
        }
        /// <summary>
        /// Uses the same Active and valid-pipeline guard, and the same next-stage rule, as the
        /// pre-deployment checks, so both sections name the same stage. Changing the rule in one
        /// method and not the other would make them disagree.
        /// </summary>
        private void CreateBuildApprovals()
        {
            if (this.build.BuildStatus_Name != BuildStatus.Active || !this.model.PipelineLoadResults.Valid)
                return;

            var lastExecutedPromotion = this.model.BuildPromotions.LastOrDefault();
            var nextStage = lastExecutedPromotion == null ? this.model.Pipeline.Stages.FirstOrDefault() : this.model.Pipeline.TryGetNextStage(lastExecutedPromotion.PipelineStage_Name);
            if (nextStage == null)
                return;

            this.divBuildApprovals.Controls.Add(
                new TitledContainer(
                    "Manual Approvals for " + nextStage.Name,
                    new ManualApprovalChecklist(this.model, nextStage)
                )
            );
        }

        /// <summary>
        /// The variables control evaluates its values in its own Initialize, not here.
        /// </summary>
        private void CreateBuildVariables()
        {
            this.divBuildVariables.Controls.Add(new BuildVariables(this.model));
        }

        /// <summary>
        /// The package list is awaited before the container list starts, so the two queries run one
        /// after the other. Both lists are appended to whatever control CreateArtifactsContainer
        /// returns, including its not-authorized and no-artifacts containers.
        /// </summary>
        private async Task CreateArtifactsAsync()
        {
            var div = CreateArtifactsContainer(this.model);
            div.Controls.Add(
                await BuildPackageList.CreateAsync(this.build),
                await BuildContainerList.CreateAsync(this.build, null)
            );

            this.divArtifacts.Controls.Add(div);
        }

        private void CreateNotes()
        {
            this.divNotes.Controls.Add(
                new SimpleControlHost(new Controls.ReleaseNotes(this.model))
            );
        }

        /// <summary>
        /// Adds one titled container per build output, in model order. When there are no outputs
        /// nothing is added and the Div stays empty.
        /// </summary>
        private void CreateReports()
        {
            var build = this.model.Build;
            var div = divBuildReports;
            foreach (var output in this.model.BuildOutpus)
            {
                var url = BuildReportHandler.MakeUrl(build.Application_Id, output.Execution_Id, output.Output_Sequence);
                var iframe = new Element("iframe");
                // Zipped HTML reports frame the preview URL, and their heading link opens the full
                // report. Any other type frames the full URL, and its link is labelled pop out
                // report.
                if (output.OutputType_Code == BuildReportOutputTypes.ZippedHtml)
                {
                    iframe.Attributes["src"] = BuildReportHandler.MakePreviewUrl(build.Application_Id, output.Execution_Id, output.Output_Sequence);
                }
                else
                {
                    iframe.Attributes["src"] = url;
                }

                iframe.Attributes["style"] = "border: none;";
                iframe.Attributes["width"] = "100%";
                // With a preview, the iframe gets a fixed height of 150. Without one, the iframe
                // is hidden and the explanatory paragraph below is shown in its place.
                var hasPreview = BuildReportHandler.HasPreview(build.Application_Id, output.Execution_Id, output.Output_Sequence);
                if (hasPreview)
                {
                    iframe.Attributes["height"] = "150";
                }
                else
                {
                    iframe.Visible = false;
                }

                var popoutLink = new PopupHyperlink
                {
                    InnerText = output.OutputType_Code == BuildReportOutputTypes.ZippedHtml ? "view full report" : "pop out report",
                    Href = url
                };

                div.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(output.Output_Name, popoutLink),
                        iframe,
                        new P(new I("This report does not have a preview available. Use the \"view full report\" link for more details.")) { Visible = !hasPreview }
                    )
                );
            }
        }

        /// <summary>
        /// Example: a group with 12 of 12 tests passed gets a Success block, while 11 of 12 gets
        /// Error. The whole section is skipped when there are no test groups.
        /// </summary>
        private void CreateUnitTests()
        {
            var results = this.model.TestGroupResults;

            if (!results.Any())
                return;

            var table = new StyledTable();

            foreach (var result in results)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new InfoBlock(
                                new SecuredLink
                                {
                                    NavigateUrl = TestResultsPage.BuildUrl(
                                        executionId: result.Execution_Id,
                                        groupName: result.Group_Name
                                    ),
                                    Text = result.Group_Name
                                }
                            )
                            {
                                BlockType = result.Total_Tests == result.Passed_Tests ? InfoBlockType.Success : InfoBlockType.Error,
                                Solid = false
                            },
                            new LiteralHtml($" ({result.Passed_Tests} of {result.Total_Tests} tests passed)")
                        )
                    )
                );
            }

            this.divUnitTests.Controls.Add(new TitledContainer("Build Tests", table));
        }

        /// <summary>
        /// Builds the deployment list from stage-level and target-level executions, preferring the
        /// more specific target execution where one clearly belongs to a stage execution.
        /// </summary>
        private void CreateExecutions()
        {
            var model = this.model;
            var stageExecutions = model.StageExecutions;
            var targetExecutions = model.TargetExecutions;
            var appId = model.Build.Application_Id;
            var myDeployments = new List<(int execId, DateTime startDate, string runState, string status, int? envId, string pipelineStage)>();
            // Case 1: there are no stage executions but some target executions, so every target
            // execution becomes a row as it is, with its environment.
            if (stageExecutions.Count == 0 && targetExecutions.Count > 0)
                myDeployments.AddRange(targetExecutions.Select(te => (te.Execution_Id, te.ExecutionStart_Date, te.ExecutionRunState_Code, te.ExecutionStatus_Code, te.Environment_Id, te.PipelineStage_Name)));
            else if (stageExecutions.Count > 0)
            {
                // Case 2: each stage execution gives exactly one row. If exactly one target
                // execution points back to it, that target's id, date, states and environment are
                // shown instead. With zero or several linked targets, the stage execution itself
                // is shown with no environment; for example, stage execution 10 with two linked
                // targets yields one row for execution 10 with envId null.
                foreach (var se in stageExecutions)
                {
                    var linkedTargetExecs = targetExecutions.Where(te => te.PipelineStageDeploymentExecution_Id == se.Execution_Id).ToList();
                    if (linkedTargetExecs.Count == 1)
                    {
                        myDeployments.Add((linkedTargetExecs[0].Execution_Id, linkedTargetExecs[0].ExecutionStart_Date, linkedTargetExecs[0].ExecutionRunState_Code, linkedTargetExecs[0].ExecutionStatus_Code, linkedTargetExecs[0].Environment_Id, linkedTargetExecs[0].PipelineStage_Name));
                    }
                    else
                    {
                        myDeployments.Add((se.Execution_Id, se.ExecutionStart_Date, se.ExecutionRunState_Code, se.ExecutionStatus_Code, null, se.PipelineStage_Name));
                    }
                }
            }
            else
            {
                // Case 3: neither kind of execution exists, so a plain message takes the place of
                // the table.
                this.divExecutions.Controls.Add(new TitledContainer("Deployments", "There are no deployments associated with this build."));
                return;
            }

            // Rows are sorted newest first by start date. Each link is secured for ExecutionView
            // on this application and, when the environment is known, on that environment.
            var execTable = new StyledTable(
                myDeployments
                    .OrderByDescending(e => e.startDate)
                    .Select(
                        x => new StyledTableRow(
                            new StyledTableCell(
                                new InfoBlock(
                                    new A(ExecutionDetailsPage.BuildUrl(x.execId), WUtil.FormatUtcDateTime(x.startDate, DateTimeFormat.FullDateAndFullTime)).ToSecuredLink(BuildMasterSecuredTask.ExecutionView, appId, null, x.envId)
                                )
                                {
                                    BlockType = GetExecutionBlockType(x.runState, x.status),
                                    Solid = false
                                },
                                "to ",
                                x.pipelineStage
                            )
                        )
                    )
            );

            this.divExecutions.Controls.Add(new TitledContainer("Deployments", execTable));
        }

        internal static Control CreateArtifactsContainer(BuildModel model)
        {
            var build = model.Build;
            var artifacts = model.BuildArtifacts;
            // Artifacts without a deployable are grouped under the empty key. Because the empty
            // string sorts before any other name, that group comes first, with an empty H3. Groups
            // and the files inside each group are sorted by name.
            var artifactPackages = artifacts.GroupBy(a => a.Deployable_Name ?? "").OrderBy(g => g.Key).Select(
                g =>
                (
                    DeployableName: g.Key,
                    Artifacts: g.OrderBy(a => a.Artifact_Name)
                )
            );

            // The add link shows only for Active builds when the user has BuildEditOther on this
            // application. The heading is built before the access check so that both early-return
            // containers can reuse it.
            var heading = new TitledContainerHeading(
                "Build Artifacts",
                new ModalHyperLink(SelectArtifactPage.BuildUrl(build.Build_Id), "add")
                {
                    Visible = build.BuildStatus_Name == BuildStatus.Active && UserContext.Current.CanPerformTask(BuildMasterSecuredTask.BuildEditOther, null, build.Application_Id, null, null)
                }
            );

            // Without ApplicationAccess the heading is still returned, but the list is replaced by
            // a message.
            if (!UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ApplicationAccess, null, build.Application_Id, null, null))
                return new TitledContainer(heading, new P("Not authorized to view artifacts."));

            // The empty message needs artifacts, packages and containers all to be empty. If only
            // packages or containers exist, an empty artifact list is rendered, and the caller
            // appends those lists to it.
            if (!artifacts.Any() && !model.Packages.Any() && !model.Containers.Any())
                return new TitledContainer(heading, new P("There are no artifacts associated with this build."));

            // Builds the row for one artifact file. Any exception while reading the size is caught
            // and shown as (not found). The download button is visible only when File.Exists finds
            // the file, and the row class records on-disk or not-on-disk.
            static StyledTableRow artifactDetails(BuildArtifacts_Extended artifact)
            {
                var downloadUrl = ArtifactDownloadHandler.BuildUrl(artifact.Application_Id, artifact.Release_Number, artifact.Build_Number, artifact.Artifact_Name);
                var fullPath = new Artifact(artifact).FullPath;
                var exists = File.Exists(fullPath);

                string fileSize;
                try
                {
                    fileSize = Util.Files.GetShortFileSize(fullPath);
                }
                catch
                {
                    fileSize = "(not found)";
                }
                return new StyledTableRow(
                    new Div { Class = "diamond" },
                    new ModalHyperLink(ArtifactDetailsPage.BuildUrl(artifact.Build_Id, artifact.Artifact_Name), artifact.Artifact_Name),
                    new Span(fileSize) { Class = "size" },
                    new ActionButtonContainer(
                        new A(downloadUrl, "download")
                    )
                    {
                        Visible = exists
                    }
                )
                {
                    Class = exists ? "on-disk" : "not-on-disk"
                };
            }

            // The query expressions produce one Li per deployable group, each holding a table with
            // one row per artifact.
            return new Div(
                new TitledContainer(
                    heading,
                    new Div(
                        new Ul(
                            from g in artifactPackages
                            select new Li(
                                new H3(g.DeployableName),
                                new StyledTable(
                                    from a in g.Artifacts
                                    select artifactDetails(a)
                                )
                            )
                        )
                    )
                    {
                        Class = "artifact-container"
                    }
                )
            );
        }

        /// <summary>
        /// Run state is checked before status, so a run that is still Executing reports Executing
        /// even if its status is Error. Once the run is neither executing nor pending, Warning,
        /// Normal and Error map to Warning, Success and Error. Any other combination, including
        /// nulls, gives Unknown.
        /// </summary>
        internal static InfoBlockType GetExecutionBlockType(string state, string status)
        {
            if (state == ExecutionRunState.Executing)
                return InfoBlockType.Executing;
            if (state == ExecutionRunState.Pending)
                return InfoBlockType.Pending;
            if (status == ExecutionStatus.Warning)
                return InfoBlockType.Warning;
            if (status == ExecutionStatus.Normal)
                return InfoBlockType.Success;
            if (status == ExecutionStatus.Error)
                return InfoBlockType.Error;

            return InfoBlockType.Unknown;
        }

        /// <summary>
        /// Timeline of the build's path through its pipeline. The constructor builds every item at
        /// once, choosing one of two layouts from the build status, and the properties below read
        /// straight through to the model.
        /// </summary>
        private sealed class BuildPromotionStatusTimeline : Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines.Timeline4
        {
            private readonly BuildModel model;

            private Privobex.BuildMaster.Pipelines.Pipeline pipeline => model.Pipeline;
            private Privobex.BuildMaster.Data.Tables.Builds_Extended build => model.Build;
            private IReadOnlyList<BuildPromotions_Extended> promotions => model.BuildPromotions;
            private IReadOnlyList<BuildPromotionsScheduled_Extended> scheduledPromotions => model.ScheduledBuildPromotions;

            public BuildPromotionStatusTimeline(BuildModel model)
            {
                this.model = model;

                if (this.build.BuildStatus_Name != BuildStatus.Active)
                {
                    this.AddItemsForNonActiveBuilds();
                }
                else
                {
                    this.AddItemsForActiveBuild();
                }
            }

            /// <summary>
            /// For non-active builds the timeline is history only: the Created item, then one item
            /// per recorded promotion in list order, with a check separator after each Completed
            /// one. lastItem tracks the final item so that a rejection can change its separator.
            /// </summary>
            private void AddItemsForNonActiveBuilds()
            {
                var lastItem = this.CreateBuildCreatedItem();
                this.Add(lastItem);

                for (int i = 0; i < this.promotions.Count; i++)
                {
                    var item = this.CreateItemForPromotion(this.promotions[i]);
                    if (this.promotions[i].PromotionStatus_Name == PromotionStatus.Completed)
                    {
                        item.SeparatorImageSrc = "/Resources/Images/pipelines/check.svg";
                    }
                    lastItem = item;
                    this.Add(lastItem);
                }

                // A rejected build gets a red separator after its last item, followed by a
                // Rejected item with date and user. When notes exist they are appended to the date
                // tooltip. The Rejected link is secured by the BuildStatus task.
                if (build.BuildStatus_Name == BuildStatus.Rejected)
                {
                    lastItem.SeparatorImageSrc = "/Resources/Images/pipelines/red-no-entry.svg";
                    var modByLi = new Li(WUtil.FormatUtcDateTime(this.build.Rejected_Date))
                    {
                        Attributes = { ["title"] = WUtil.FormatUtcDateTime(this.build.Rejected_Date, DateTimeFormat.FullDateAndFullTime) }
                    };
                    var modFromLi = new Li("by " + this.build.RejectedBy_User_Name)
                    {
                        Attributes = { ["title"] = this.build.RejectedBy_User_Name }
                    };
                    if (!string.IsNullOrEmpty(this.build.Rejection_Notes))
                        modByLi.Attributes["title"] += ": " + build.Rejection_Notes;

                    var content = new ModalHyperLink(EditBuildStatusPage.BuildUrl(build.Build_Id), "Rejected").ToSecuredLink(BuildMasterSecuredTask.BuildStatus, build.Application_Id);
                    this.Add(
                        new Timeline4Item(
                            content,
                            modByLi, modFromLi
                        )
                        {
                            Status = StatusType.Failed
                        }
                    );
                }
                // A Deployed build gets a trailing deployed item. Any other non-active status ends
                // the timeline after the promotions.
                if (build.BuildStatus_Name == BuildStatus.Deployed)
                {
                    var content = new ModalHyperLink(EditBuildStatusPage.BuildUrl(build.Build_Id), "deployed").ToSecuredLink(BuildMasterSecuredTask.BuildStatus, build.Application_Id);
                    this.Add(
                        new Timeline4Item(
                            content
                        )
                    );
                }
            }

            /// <summary>
            /// Active builds list every pipeline stage, not only the promoted ones, and show at
            /// each stage what can happen next.
            /// </summary>
            private void AddItemsForActiveBuild()
            {
                // First pass: for each stage, collects its neighbours plus the first promotion and
                // first scheduled promotion whose stage name matches case-insensitively.
                var stageInfos = pipeline.Stages.Select((stage, i) =>
                {
                    var nextStage = i + 1 < pipeline.Stages.Count ? pipeline.Stages[i + 1] : null;
                    var prevStage = i > 0 ? pipeline.Stages[i - 1] : null;

                    var promotion = promotions.FirstOrDefault(p => string.Equals(p.PipelineStage_Name, stage.Name, StringComparison.OrdinalIgnoreCase));
                    var nextPromotion = nextStage == null ? null : promotions.FirstOrDefault(p => string.Equals(p.PipelineStage_Name, nextStage.Name, StringComparison.OrdinalIgnoreCase));
                    var prevPromotion = prevStage == null ? null : promotions.FirstOrDefault(p => string.Equals(p.PipelineStage_Name, prevStage.Name, StringComparison.OrdinalIgnoreCase));

                    var scheduled = scheduledPromotions.FirstOrDefault(p => string.Equals(p.PipelineStage_Name, stage.Name, StringComparison.OrdinalIgnoreCase));
                    var nextScheduled = nextStage == null ? null : scheduledPromotions.FirstOrDefault(p => string.Equals(p.PipelineStage_Name, nextStage.Name, StringComparison.OrdinalIgnoreCase));

                    return (stage, nextStage, prevStage, promotion, nextPromotion, prevPromotion, scheduled, nextScheduled);
                }).ToList();

                // Second pass adds the promotion permissions. This tuple puts prevPromotion before
                // nextPromotion, unlike stageInfos, and the positional deconstruction in the
                // foreach below depends on that order.
                var list = stageInfos.Select((sp, i) =>
                {
                    string reason = null;
                    string nextReason = null;
                    // A stage is offered for deployment only when it has no promotion yet, the
                    // pipeline does not enforce stage order or it is the first stage or the previous
                    // stage's promotion completed, and the model allows it. Because && short-circuits,
                    // reason stays null whenever an earlier condition fails.
                    bool canPromote = sp.promotion == null && (!pipeline.EnforceStageSequence || i == 0 || sp.prevPromotion?.PromotionStatus_Name == PromotionStatus.Completed) && this.model.CanPromote(sp.stage.Name, out reason);
                    // canPromoteNext requires that the next stage has no promotion, this stage's
                    // promotion is Completed and a next stage exists. Only then is the model
                    // asked, and only then is nextReason filled.
                    bool canPromoteNext = sp.nextPromotion == null && sp.promotion?.PromotionStatus_Name == PromotionStatus.Completed && sp.nextStage?.Name != null && this.model.CanPromote(sp.nextStage.Name, out nextReason);

                    return (sp.stage, sp.nextStage, sp.prevStage, sp.promotion, sp.prevPromotion, sp.nextPromotion, sp.scheduled, sp.nextScheduled, canPromote, reason, canPromoteNext, nextReason);
                }).ToList();

                // The Created item's separator describes the first stage: a check if it is
                // promoted, a play icon if it can be deployed, a no-entry icon otherwise. With no
                // stages, FirstOrDefault returns a default tuple with a null promotion and
                // canPromote false, so no-entry is shown.
                Timeline4Item lastItem = CreateBuildCreatedItem();
                var firstStage = list.FirstOrDefault();
                if (firstStage.promotion == null)
                {
                    if (firstStage.canPromote)
                    {
                        lastItem.SeparatorImageSrc = "/Resources/Images/pipelines/green-play-button.svg";
                    }
                    else
                    {
                        lastItem.SeparatorImageSrc = "/Resources/Images/pipelines/red-no-entry.svg";
                    }
                }
                else
                {
                    lastItem.SeparatorImageSrc = "/Resources/Images/pipelines/check.svg";
                }
                this.Add(lastItem);

                foreach (var (stage, nextStage, _, promotion, prevPromotion, nextPromotion, scheduled, nextScheduled, canPromote, reason, canPromoteNext, nextReason) in list)
                {
                    Timeline4Item item;
                    // An unpromoted stage gets one action, checked in order: scheduled automatic
                    // deployment, normal deploy, force after a completed previous stage, or a
                    // title link for users who can deploy. Deploy and force become links only when
                    // the model allows them; otherwise the same label is plain text.
                    if (promotion != null)
                        item = CreateItemForPromotion(promotion, stage);
                    else
                    {
                        item = new Timeline4Item(pipeline, stage);

                        if (scheduled != null)
                        {
                            var deployItem = this.model.CanPerformDeploy(stage.Name) ? InfoBlock.Pending(
                                new ModalHyperLink(PromoteBuildPage.BuildUrl(this.build.Application_Id, this.build.Release_Number, this.build.Build_Number, stage.Name), "automatic")
                            )
                                :
                            InfoBlock.Pending("automatic");
                            item.Status = StatusType.Pending;
                            var promoteOn = new Li();
                            // A scheduled time that has already passed means the deployment is
                            // waiting only on approvals, so it is shown as blocked. A future time
                            // shows the formatted UTC date.
                            if (DateTime.UtcNow > scheduled.PromoteOn_Date)
                            {
                                promoteOn.InnerHtml = "<i>blocked</i>";
                                promoteOn.Attributes["title"] = "will automatically deploy once all approvals are met";
                            }
                            else
                            {
                                promoteOn.InnerText = WUtil.FormatUtcDateTime(scheduled.PromoteOn_Date);
                                promoteOn.Attributes["title"] = "will automatically deploy once all approvals are met and time has passed";
                            }
                            item.Add(promoteOn); item.Add(new Li(deployItem));
                        }
                        else if (canPromote)
                        {
                            // Reached only when nothing is scheduled and the earlier canPromote
                            // test passed, so the stage is offered as an ordinary deploy.
                            var deployItem = this.model.CanPerformDeploy(stage.Name) ? InfoBlock.Pending(new ModalHyperLink(PromoteBuildPage.BuildUrl(this.build.Application_Id, this.build.Release_Number, this.build.Build_Number, stage.Name), "deploy")) : InfoBlock.Pending("deploy");
                            item.Status = StatusType.Pending;
                            item.Add(new Li(deployItem));
                        }
                        else if (prevPromotion?.PromotionStatus_Name == PromotionStatus.Completed)
                        {
                            // Reached when the stage cannot be promoted normally but the previous
                            // stage completed. The item becomes a Warning with a force action.
                            var forceItem = this.model.CanPerformForce(stage.Name) ? InfoBlock.Warning(new ModalHyperLink(PromoteBuildPage.BuildUrl(this.build.Application_Id, this.build.Release_Number, this.build.Build_Number, stage.Name), "force")) : InfoBlock.Warning("force");
                            item.Status = StatusType.Warning;
                            item.Add(new Li(forceItem));
                        }
                        else if (this.model.CanPerformDeploy(stage.Name))
                        {
                            // Replaces the stage title with a link to the promote page and leaves
                            // the item status unset.
                            item.Title.Controls.Clear();
                            item.Title.Controls.Add(new ModalHyperLink(PromoteBuildPage.BuildUrl(this.build.Application_Id, this.build.Release_Number, this.build.Build_Number, stage.Name), stage.Name));
                        }

                    }

                    // Chooses the separator after this stage, first match wins: a check if the
                    // next stage is already promoted, a clock if the next stage is scheduled,
                    // otherwise this stage's own state. Example: this stage Completed, next stage
                    // promotable and this stage's AutoPromote false gives the green play button;
                    // AutoPromote true gives the loading animation.
                    if (nextPromotion != null)
                    {
                        item.SeparatorImageSrc = "/Resources/Images/pipelines/check.svg";
                    }
                    else if (nextScheduled != null || nextPromotion?.PromotionStatus_Name == PromotionStatus.AwaitingExecution)
                    {
                        item.SeparatorImageSrc = "/Resources/Images/pipelines/purple-clock.svg";
                    }
                    else
                    {
                        // If none of these branches match, for example for a stage with no
                        // promotion, the separator keeps whatever value the new item had.
                        if (promotion?.PromotionStatus_Name == PromotionStatus.Executing)
                            item.SeparatorImageSrc = "/Resources/Images/pipelines/status-loading.gif";
                        else if (promotion?.PromotionStatus_Name == PromotionStatus.Failed)
                            item.SeparatorImageSrc = "/Resources/Images/pipelines/red-no-entry.svg";
                        else if (promotion?.PromotionStatus_Name == PromotionStatus.Completed && !canPromoteNext)
                            item.SeparatorImageSrc = "/Resources/Images/pipelines/red-no-entry.svg";
                        else if (canPromoteNext)
                            item.SeparatorImageSrc = stage.AutoPromote ? "/Resources/Images/pipelines/status-loading.gif" : "/Resources/Images/pipelines/green-play-button.svg";
                    }

                    this.Add(item);
                }

                // When the pipeline does not deploy the release after its last stage, a set
                // deployed item is added. It shows Success once the last stage's promotion is
                // Completed. With no stages the default tuple has no promotion, so the item keeps
                // its default status.
                if (!this.pipeline.PostDeploymentOptions.DeployRelease)
                {
                    var setDeployed = new Timeline4Item(
                        new ModalHyperLink(DeployBuildPage.BuildUrl(this.build.Build_Id), "set deployed").ToSecuredLink(BuildMasterSecuredTask.BuildDeploy, build.Application_Id)
                    );
                    var lastStage = list.LastOrDefault();
                    if (lastStage.promotion?.PromotionStatus_Name == PromotionStatus.Completed)
                        setDeployed.Status = StatusType.Success;

                    this.Add(setDeployed);
                }

            }
            /// <summary>
            /// The check separator is only a default. AddItemsForActiveBuild overwrites it to
            /// describe the first stage.
            /// </summary>
            private Timeline4Item CreateBuildCreatedItem()
            {
                var modByLi = new Li(WUtil.FormatUtcDateTime(this.build.CreatedOn_Date))
                {
                    Attributes = { ["title"] = WUtil.FormatUtcDateTime(this.build.CreatedOn_Date, DateTimeFormat.FullDateAndFullTime) }
                };
                var modFromLi = new Li("by " + this.build.CreatedBy_User_Name)
                {
                    Attributes = { ["title"] = this.build.CreatedBy_User_Name }
                };

                return new Timeline4Item(
                    new LiteralHtml("Created"),
                    modByLi, modFromLi)
                {
                    SeparatorImageSrc = "/Resources/Images/pipelines/check.svg"
                };
            }
            /// <summary>
            /// stage is null only on the non-active path, where the item title is just the stage
            /// name. With a stage, the item uses the pipeline's rendering of that stage.
            /// </summary>
            private Timeline4Item CreateItemForPromotion(BuildPromotions_Extended promotion, Privobex.BuildMaster.Pipelines.PipelineStage stage = null)
            {
                // An AwaitingExecution promotion on the active path is shown as pending, executing
                // or scheduled instead of with a result.
                if (stage != null && promotion.PromotionStatus_Name == PromotionStatus.AwaitingExecution)
                {
                    return this.CreateItemForExecutingPromotion(promotion, stage);
                }
                var item = stage == null ? new Timeline4Item(new Span(promotion.PipelineStage_Name)) : new Timeline4Item(pipeline, stage);
                // Promotion status is compared case-insensitively: Completed maps to Success,
                // Failed to Failed, and anything else to Pending.
                var status = AH.Switch<string, StatusType>(promotion.PromotionStatus_Name, StringComparer.OrdinalIgnoreCase)
                    .Case(PromotionStatus.Completed, StatusType.Success)
                    .Case(PromotionStatus.Failed, StatusType.Failed)
                    .Default(StatusType.Pending)
                    .End();

                item.Status = status;
                // The date shown comes from the latest stage execution for this promotion, else
                // the latest target execution, else the promotion date with Normal status. An
                // empty query yields a default DateTime, which is what the == default checks
                // detect.
                var (actionDate, deploymentStatus) = model.StageExecutions.Where(se => se.Promotion_Id == promotion.Promotion_Id).OrderByDescending(se => se.ExecutionStart_Date).Select(se => (se.ExecutionStart_Date, se.ExecutionStatus_Code)).FirstOrDefault();

                if (actionDate == default)
                    (actionDate, deploymentStatus) = model.TargetExecutions.Where(te => te.Promotion_Id == promotion.Promotion_Id).OrderByDescending(te => te.ExecutionStart_Date).Select(te => (te.ExecutionStart_Date, te.ExecutionStatus_Code)).FirstOrDefault();

                if (actionDate == default)
                    (actionDate, deploymentStatus) = (promotion.Promoted_Date, ExecutionStatus.Normal);

                // A Warning execution status overrides the item status. Example: a Failed
                // promotion whose latest execution ended with Warning shows a Warning item and
                // block, but its link still reads resolve, because the link text uses the status
                // from before the override.
                if (deploymentStatus == ExecutionStatus.Warning)
                {
                    item.Status = StatusType.Warning;
                }

                // The short UTC date is the visible text, and the tooltip combines the promoting
                // user with the full date and time.
                var modByLi = new Li
                {
                    InnerText = WUtil.FormatUtcDateTime(actionDate),
                    Attributes = { ["title"] = WUtil.FormatFriendlyUserActionTime(promotion.PromotedBy_Name, actionDate, DateTimeFormat.FullDateAndFullTime) }
                };

                var modFromLi = new InfoBlock(
                    new ModalHyperLink
                    {
                        Href = PromotionDetailsPage.BuildUrl(promotion.Promotion_Id),
                        InnerText = status == StatusType.Failed ? "resolve" : "details"
                    }
                )
                {
                    BlockType = item.Status == StatusType.Failed
                                                    ? InfoBlockType.Error
                                                    : item.Status == StatusType.Success
                                                        ? InfoBlockType.Success
                                                        : item.Status == StatusType.Warning
                                                            ? InfoBlockType.Warning
                                                            : InfoBlockType.Information
                };
                item.Add(modByLi);
                item.Add(new Li(modFromLi));

                return item;
            }
            /// <summary>
            /// Finds the first stage execution with the same stage name, compared with == and so
            /// case-sensitively, whose run state is not Completed. If there is none, a pending link
            /// is shown.
            /// </summary>
            private Timeline4Item CreateItemForExecutingPromotion(BuildPromotions_Extended promotion, Privobex.BuildMaster.Pipelines.PipelineStage stage)
            {
                var item = new Timeline4Item(pipeline, stage) { Status = StatusType.Pending };
                var execution = model.StageExecutions.FirstOrDefault(e => ((e.PipelineStage_Name == promotion.PipelineStage_Name) && (e.ExecutionRunState_Code != ExecutionRunState.Completed)));
                if (execution == null)
                {
                    item.Add(new Li(InfoBlock.Pending(new ModalHyperLink(PromotionDetailsPage.BuildUrl(promotion.Promotion_Id), "pending"))));
                }
                else if ((execution.ExecutionRunState_Code == ExecutionRunState.Executing) || (execution.ExecutionStart_Date < DateTime.UtcNow.AddMinutes(1)))
                {
                    item.Add(new Li(new InfoBlock(new ModalHyperLink(PromotionDetailsPage.BuildUrl(promotion.Promotion_Id), "executing")) { BlockType = InfoBlockType.Executing }));
                }
                else
                {
                    item.Add(
                        new Li
                        {
                            InnerText = WUtil.FormatUtcDateTime(execution.ExecutionStart_Date),
                            Attributes = { ["title"] = "will automatically execute at the scheduled time" }
                        }
                    );
                    item.Add(
                        new Li(new InfoBlock(new ModalHyperLink(PromotionDetailsPage.BuildUrl(promotion.Promotion_Id), "scheduled")) { BlockType = default(InfoBlockType), Classes = { "scheduled" } })
                    );
                }

                return item;
            }
        }

        /// <summary>
        /// Variables table for the build. canManage is fixed at construction (an Active build and
        /// BuildEditOther on the application) and controls the edit links, delete buttons and
        /// header actions.
        /// </summary>
        private sealed class BuildVariables : Div
        {
            private readonly bool canManage;
            private readonly int buildId;
            private readonly IBuildMasterContext context;
            private readonly Applications_Extended application;
            private readonly BuildModel model;
            public BuildVariables(BuildModel model)
            {
                var build = model.Build;
                this.model = model;
                this.application = ApplicationCache.GetApplication(build.Application_Id);
                this.buildId = build.Build_Id;
                this.canManage = build.BuildStatus_Name == BuildStatus.Active && UserContext.Current.CanPerformTask(BuildMasterSecuredTask.BuildEditOther, null, build.Application_Id, null, null);
                // Evaluation context built from the build's application, latest execution, latest
                // promotion, release and build ids. Each variable is evaluated against it.
                this.context = new SimpleBuildMasterContext(
                    null,
                    build.Application_Id,
                    null,
                    build.Latest_Execution_Id,
                    null,
                    null,
                    build.Latest_Promotion_Id,
                    null,
                    build.Release_Id,
                    build.Build_Id
                );

                this.Classes.Add("variable-value-container");
            }

            protected override void Initialize()
            {
                base.Initialize();

                // Blocks Initialize until the asynchronous rendering finishes, so the titled
                // container is in Controls before Initialize returns.
                Task.Run(this.InitializeAsync).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Evaluates the variables one at a time, awaiting each before the next, and turns each
            /// into a row holding its name, value and delete button.
            /// </summary>
            private async Task InitializeAsync()
            {
                var table = new StyledTable();
                var vars = this.model.BuildVariables;
                var renderer = VariableValueRenderers.CreateForApplication(this.application);
                foreach (var v in vars)
                {
                    var result = await renderer.EvaluateAsync(this.context, v);
                    var (value, helpText) = (result.Control, result.HelpText);
                    // Sigil for the value type: $ for scalar, @ for vector, and % for any other
                    // value type.
                    var symbol = v.ValueType_Code == VariableValueType.Scalar ? '$' : v.ValueType_Code == VariableValueType.Vector ? '@' : '%';
                    table.Rows.Add(
                        new StyledTableRow(
                            new StyledTableCell(
                                !this.canManage
                                ?
                                (Element)new Span(symbol + v.Variable_Name)
                                :
                                new ModalHyperLink
                                {
                                    InnerText = symbol + v.Variable_Name,
                                    Href = CreateOrEditPackageVariablePage.BuildUrl(this.buildId, v.Variable_Name),
                                    UpdateOnClose = table
                                },
                                helpText is null ? "" : (object)new SmallHelpIcon(helpText, true) { DialogTitle = symbol + v.Variable_Name + " Value" }
                            ),
                            new StyledTableCell(value)
                            {
                                Class = "fixed-width"
                            },
                            new ActionButtonContainer(
                                new SmallDeleteActionButton(ActionHandlerDirective.Create<int, string>(DeleteBuildVariable, v.Build_Id, v.Variable_Name), "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?")
                                {
                                    UpdateOnClose = table,
                                    Visible = this.canManage
                                }
                            )
                        )
                    );
                }

                // Bulk edit and add are shown only to managers. The empty message shows when the
                // model has no variables, and the empty table is still added.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Build Variables",
                            new ActionButtonContainer(new ModalHyperLink(EditJsonPackageVariablesPage.BuildUrl(this.buildId), "bulk edit"), " | ", new ModalHyperLink { InnerText = "add", Href = CreateOrEditPackageVariablePage.BuildUrl(this.buildId, null), UpdateOnClose = table })
                            {
                                Visible = this.canManage
                            }
                        ),
                        table,
                        new P("There are no variables to display.") { Visible = vars.Count == 0 }
                    )
                );
            }

            /// <summary>
            /// AJAX delete handler. It loads the build to find its application and validates
            /// BuildEditOther for it before deleting, so hiding the button is not the only check.
            /// </summary>
            [Privobex.Web.Handlers.AjaxMethod]
            [Privobex.Security.ForceManualTaskValidation]
            private static void DeleteBuildVariable(int buildId, string variableName)
            {
                var build = DB.Builds_GetBuildById(buildId);

                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildEditOther, applicationId: build.Application_Id);

                DB.Variables_DeleteBuildVariable(buildId, variableName);
            }
        }
        /// <summary>
        /// Packages attached to the build. The rows are prepared in the async factory, and
        /// Initialize only wraps them in a table.
        /// </summary>
        private sealed class BuildPackageList : Div
        {
            private readonly Builds_Extended build;
            private readonly IList<Packages_Extended> packages;
            private readonly IEnumerable<StyledTableRow> packageRows;

            private BuildPackageList(IList<Packages_Extended> packages, Builds_Extended build, IEnumerable<StyledTableRow> packageRows)
            {
                // Each constructor argument is required, and a null argument throws
                // ArgumentNullException.
                this.build = build ?? throw new ArgumentNullException(nameof(build));
                this.packages = packages ?? throw new ArgumentNullException(nameof(packages));
                this.packageRows = packageRows ?? throw new ArgumentNullException(nameof(packageRows));
                this.Classes.Add("build-package-list");
            }

            /// <summary>
            /// Sorts active packages first, since descending order on the bool puts true before
            /// false, then by package name.
            /// </summary>
            public static async Task<BuildPackageList> CreateAsync(Builds_Extended build)
            {
                using var db = new DB.Context();
                var packages = (await db.Packages_GetPackagesAsync(Build_Id: build.Build_Id)).OrderByDescending(p => p.Active_Indicator).ThenBy(p => p.Package_Name).ToList();

                var packageRows = new List<StyledTableRow>();
                foreach (var package in packages)
                {
                    packageRows.Add(CreatePackageRow(package));
                }

                return new BuildPackageList(packages, build, packageRows);
            }

            protected override IEnumerable<ClientResource> GetClientResources()
            {
                yield return this.GetSideBySideStyleSheetResource();
            }

            protected override void Initialize()
            {
                base.Initialize();

                this.Controls.Add(
                    new Div(
                        new StyledTable(this.packageRows)
                    )
                );
            }

            /// <summary>
            /// Changes a package's active flag inside a transaction. The privilege check runs
            /// before the update and the commit comes last, so an unknown package id or a failed
            /// check leaves nothing committed.
            /// </summary>
            [Privobex.Web.Handlers.AjaxMethod]
            private static async Task SetPackageActivation(int packageId, bool active)
            {
                using var db = new DB.Context();
                db.BeginTransaction();

                var package = await db.Packages_GetPackageAsync(packageId);
                if (package != null)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildEditOther, applicationId: package.Application_Id);
                    await db.Packages_SetActiveAsync(packageId, active);
                    db.CommitTransaction();
                }
            }
            /// <summary>
            /// Follows the same pattern as activation: look up the package, validate BuildEditOther
            /// for its application, delete, then commit. An unknown id does nothing.
            /// </summary>
            [Privobex.Web.Handlers.AjaxMethod]
            private static async Task DeletePackage(int packageId)
            {
                using var db = new DB.Context();
                db.BeginTransaction();

                var package = await db.Packages_GetPackageAsync(packageId);
                if (package != null)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildEditOther, applicationId: package.Application_Id);
                    await db.Packages_DeletePackageAsync(packageId);
                    db.CommitTransaction();
                }
            }

            /// <summary>
            /// An active package gets one button, which deactivates it. An inactive package gets a
            /// reactivate button and a delete button with confirmation, so on this page a package
            /// must be deactivated before it can be deleted.
            /// </summary>
            private static StyledTableRow CreatePackageRow(Packages_Extended package)
            {
                IEnumerable<object> formatButtons()
                {
                    if (package.Active_Indicator)
                    {
                        yield return new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int, bool>(SetPackageActivation, package.Package_Id, false));
                    }
                    else
                    {
                        yield return new SmallRedoActionButton(ActionHandlerDirective.CreateAsync<int, bool>(SetPackageActivation, package.Package_Id, true));
                        yield return new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int>(DeletePackage, package.Package_Id), "Are you sure you want to remove this package from the build?");
                    }
                }

                var tr = new StyledTableRow(
                    new Div(
                        RemotePackageBlock.Create(package)
                    ),
                    new ActionButtonContainer(formatButtons())
                )
                {
                    Classes = { "romp" }
                };

                if (!(bool)package.Active_Indicator)
                {
                    tr.Classes.Add("inactive");
                }

                return tr;
            }

            /// <summary>
            /// Shows a package as an icon plus a link to its view URL, or as an error block with
            /// the error as tooltip when error is non-null.
            /// </summary>
            internal sealed class RemotePackageBlock : SimpleVirtualCompositeControl
            {
                public static RemotePackageBlock Create(Packages_Extended p)
                {
                    if (p == null)
                        throw new ArgumentNullException(nameof(p));

                    return new RemotePackageBlock(p.Package_Name, p.Version_Text, null, p.PackageType_Code, p.GetViewUrl());
                }

                private RemotePackageBlock(string name, string version, string error, string type, string viewUrl)
                {
                    if (error != null)
                    {
                        base.Controls.Add(
                            new InfoBlock(
                                name,
                                " ",
                                version
                            )
                            {
                                Attributes = { { "title", error } },
                                BlockType = InfoBlockType.Error
                            }
                        );
                    }
                    else
                    {
                        base.Controls.Add(
                            new Span(
                                new Img("/Resources/Images/Icons/package-" + getIcon(type) + ".svg"),
                                new A(viewUrl, name + " " + version)
                            )
                            {
                                Class = "remote-package-block"
                            }
                        );
                    }

                    // A NuGet type, matched case-insensitively, uses the nuget icon, and every
                    // other type falls back to upack.
                    static string getIcon(string type)
                    {
                        return AH.Switch<string, string>(type, StringComparer.OrdinalIgnoreCase)
                            .Case(PackageTypes.NuGet, "nuget")
                            .Default("upack")
                            .End();
                    }

                }
            }
        }
        /// <summary>
        /// Same structure as the package list, for the container images attached to the build.
        /// </summary>
        private sealed class BuildContainerList : Div
        {
            private readonly int? count;
            private readonly Builds_Extended build;
            private readonly IList<Containers_Extended> containers;
            private readonly IEnumerable<StyledTableRow> containerRows;

            private BuildContainerList(IList<Containers_Extended> containers, Builds_Extended build, IEnumerable<StyledTableRow> packageRows, int? count)
            {
                this.build = build ?? throw new ArgumentNullException(nameof(build));
                this.containers = containers ?? throw new ArgumentNullException(nameof(containers));
                this.containerRows = packageRows ?? throw new ArgumentNullException(nameof(packageRows));
                this.count = count;
                this.Classes.Add("build-container-list");
            }

            /// <summary>
            /// Container sources are loaded once and shared by every row. count is stored exactly
            /// as passed.
            /// </summary>
            public static async Task<BuildContainerList> CreateAsync(Builds_Extended build, int? count)
            {
                using var db = new DB.Context();
                var containers = await db.Containers_GetContainersAsync(Build_Id: build.Build_Id);
                var sources = SDK.GetContainerSources().ToList();
                var containerRows = new List<StyledTableRow>();
                foreach (var container in containers)
                {
                    var row = CreateContainerRow(container, sources);
                    containerRows.Add(row);
                }

                return new BuildContainerList(containers, build, containerRows, count);
            }

            protected override IEnumerable<ClientResource> GetClientResources()
            {
                yield return this.GetSideBySideStyleSheetResource();
            }

            protected override void Initialize()
            {
                base.Initialize();

                this.Controls.Add(
                    new Div(
                        new StyledTable(this.containerRows)
                    )
                );
            }

            /// <summary>
            /// Toggles a container's active flag. It validates BuildEditOther for the container's
            /// application before the update and commits only after it, and an unknown id does
            /// nothing.
            /// </summary>
            [Privobex.Web.Handlers.AjaxMethod]
            private static async Task SetContainerActivation(int containerId, bool active)
            {
                using var db = new DB.Context();
                db.BeginTransaction();

                var container = await db.Containers_GetContainerAsync(containerId);
                if (container != null)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildEditOther, applicationId: container.Application_Id);
                    await db.Containers_SetActiveAsync(containerId, active);
                    db.CommitTransaction();
                }
            }
            /// <summary>
            /// Deletes a container under the same lookup, privilege check and transaction pattern
            /// as activation.
            /// </summary>
            [Privobex.Web.Handlers.AjaxMethod]
            private static async Task DeleteContainer(int containerId)
            {
                using var db = new DB.Context();
                db.BeginTransaction();

                var container = await db.Containers_GetContainerAsync(containerId);
                if (container != null)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildEditOther, applicationId: container.Application_Id);
                    await db.Containers_DeleteContainerAsync(containerId);
                    db.CommitTransaction();
                }
            }

            /// <summary>
            /// Each row shows repository:tag with the image digest, or (unknown digest) when the
            /// digest is null, then the tag and the activation buttons, which follow the same rules
            /// as for packages.
            /// </summary>
            private static StyledTableRow CreateContainerRow(Containers_Extended container, IList<SDK.ContainerSourceInfo> sources)
            {
                var source = sources.FirstOrDefault(s => s.ResourceInfo.Name == container.SecureResource_Name);
                IEnumerable<object> formatButtons()
                {
                    if (container.Active_Indicator)
                    {
                        yield return new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int, bool>(SetContainerActivation, container.Container_Id, false));
                    }
                    else
                    {
                        yield return new SmallRedoActionButton(ActionHandlerDirective.CreateAsync<int, bool>(SetContainerActivation, container.Container_Id, true));
                        yield return new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int>(DeleteContainer, container.Container_Id), "Are you sure you want to remove this container from the build?");
                    }
                }
                var tr = new StyledTableRow(
                    new Div(
                        new Span(
                            new Img("/Resources/Images/Icons/package-romp.svg"),
                            new Span($"{container.Repository_Name}:{container.Tag_Name}")
                        )
                        {
                            Class = "remote-container-block"
                        },
                        new Div(container.Image_Digest?.ToString() ?? "(unknown digest)") { Class = "hash" }
                    ),
                    container.Tag_Name,
                    new ActionButtonContainer(formatButtons())
                )
                {
                    Classes = { "romp" }
                };

                return tr;
            }
        }
    }
}
