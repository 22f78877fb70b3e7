/*
 * Renders the visual editor for one pipeline: a banner, tabs that switch to the JSON editor,
 * status boxes, pipeline details and variables, a stage timeline, and one panel per stage covering
 * its gate, variables, windows, steps and targets. CreateChildControls fills a set of divs held in
 * fields before it assembles the layout, so that modal links and action buttons can name those
 * same divs as partial-render targets. Edit links open modal pages. Delete buttons call static
 * Ajax methods that load the working copy of the pipeline, change it and save it back. After a
 * change, only the named divs and the unsaved-changes warning are re-rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Pipelines;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Div = Privobex.Web.Controls.SimpleHtml.Div;
using I = Privobex.Web.Controls.SimpleHtml.I;
using Span = Privobex.Web.Controls.SimpleHtml.Span;
using Tab = Privobex.Web.Controls.Layout.Tab;
using UnderlinedTabs = Privobex.Web.Controls.Layout.UnderlinedTabs;
using Privobex.BuildMaster.Rafts;
using Privobex.ExecutionEngine.Parser;
using Privobex.Web.ClientResources;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using PartialRenderDirective = Privobex.Web.Controls.PartialRenderDirective;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    /// <summary>
    /// The page itself requires EditPipelineConfiguration, while the Ajax delete methods below each
    /// check ManagePipelines separately, scoped to the application taken from the pipeline id.
    /// </summary>
    [CanonicalUrl("/pipelines/pipeline")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditPipelineConfiguration)]
    internal sealed class PipelineOverviewPage : PipelineEditorPage
    {
        /// <summary>
        /// Holds the unsaved-changes box. Every directive built by Update adds this div to its
        /// targets, so the box is re-evaluated after any edit made on the page.
        /// </summary>
        private Div divUnsavedWarning = new Div();
        /// <summary>
        /// These divs are fields rather than locals so that the same instances can be filled during
        /// CreateChildControls and named as refresh targets by links built afterwards.
        /// </summary>
        private Div divPipelineDetails = new Div();
        private Div divPipelineVariables = new Div();
        /// <summary>
        /// Both UpdateStage and UpdateAllStages include this div, so the timeline is redrawn after
        /// any change to a stage.
        /// </summary>
        private Div divPipelineStagesTimeline = new Div();
        private Div divAllPipelineStages = new Div();

        /// <summary>
        /// When no context application is given, the URL falls back to the application inside the
        /// pipeline id, so BuildUrl(id, null) links within the pipeline's own application.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, ApplicationId? context)
        {
            return BuildUrlBase<PipelineOverviewPage>(context ?? pipelineId.ApplicationId, Arg("PipelineId", pipelineId));
        }

        protected override void IncludePageClientResources()
        {
            // The base resources are included first, then the resource named
            // inedojq_actionhyperlink is added for this page.
            base.IncludePageClientResources();
            this.IncludeClientResource(PrivobexLibWebCR.inedojq_actionhyperlink);
        }
        protected override void CreateChildControls()
        {
            // A pipeline that doesn't exist yet can only be viewed by users for whom CanManage
            // holds. Everyone else is redirected to the pipeline list for this application.
            var loadResults = RaftPipelineInfo;
            if (!loadResults.Exists && !CanManage)
            {
                Context.Response.RedirectAndCompleteRequest(ListPipelinesPage.BuildUrl(this.ApplicationId, false));
                // The return stops control creation once the redirect has been issued.
                return;
            }

            loadResults = RaftPipelineInfo;
            var pipeline = loadResults.Pipeline;

            // Managers see the working copy instead of the loaded pipeline. If there is no working
            // copy, they are sent to the JSON editor, and the return keeps the code below from
            // running against a null pipeline.
            if (CanManage)
            {
                pipeline = this.WorkingPipeline;
                if (pipeline == null)
                {
                    Context.Response.Redirect(PipelineJsonPage.BuildUrl(this.PipelineId, this.ApplicationId));
                    return;
                }
            }

            loadResults = RaftPipelineInfo;
            // The app-relative id is preferred. Only when it is null does the title fall back to
            // the pipeline name, so a pipeline named "Release" would get the title "Release
            // Pipeline".
            base.Title = loadResults.ToAppRelativeId() ?? (pipeline.Name + " Pipeline");

            // These calls must run before MainContent.Add, because they fill the divs that the
            // layout below places on the page.
            CreateUnsavedWarning();

            CreatePipelineDetails();
            CreatePipelineVariables();
            CreatePipelineStageTimeline();
            CreateAllPipelineStages();

            // The Visual Editor tab is marked as current. The "Cancel Create" button passes the
            // pipeline id string to DeleteWorkingFile and refreshes the page once the confirmation
            // is accepted.
            this.MainContent.Add
            (
                CreatePageBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Visual Editor", BuildUrl(this.PipelineId, this.ApplicationId), true),
                        new Tab("JSON Editor", PipelineJsonPage.BuildUrl(this.PipelineId, this.ApplicationId))
                    ),
                    this.divUnsavedWarning,
                    new InfoBox(
                        InfoBoxType.Instructional,
                        new H2("This pipeline hasn't been created yet."),
                        new ActionButtonContainer(
                            new ActionButtonLink()
                            {
                                InnerText = "Cancel Create",
                                Class = "button solid grey",
                                ConfirmationMessage = "Are you sure you want to cancel editing? Your working changes will be removed.",
                                ActionHandler = ActionHandlerDirective.Create(DeleteWorkingFile, this.PipelineId.ToString()),
                                RefreshOnClose = true
                            },
                            new ButtonLink(SavePipelinePage.BuildUrl(this.PipelineId, this.ApplicationId), "Create Pipeline")
                        )
                    )
                    {
                        // The create box appears only for a pipeline that doesn't exist. The
                        // unsaved warning requires that the pipeline exists, so at most one of the
                        // two boxes shows at a time.
                        Visible = !RaftPipelineInfo.Exists
                    },
                    new TwoColumnContainer(divPipelineDetails, divPipelineVariables),
                    divPipelineStagesTimeline,
                    divAllPipelineStages
                )
            );
        }

        /// <summary>
        /// Builds the box that offers either to undo the working changes, through DeleteWorkingFile
        /// with a page refresh, or to review them on SavePipelinePage.
        /// </summary>
        private void CreateUnsavedWarning()
        {
            this.divUnsavedWarning.Controls.Add(
                new InfoBox(
                    InfoBoxType.Instructional,
                    new H2("There are unsaved changes to this pipeline."),
                    new ActionButtonContainer(
                        new ActionButtonLink()
                        {
                            InnerText = "Undo Changes",
                            Class = "button solid red",
                            ConfirmationMessage = "Are you sure you want to cancel editing? Changes will be reverted.",
                            ActionHandler = ActionHandlerDirective.Create(DeleteWorkingFile, this.PipelineId.ToString()),
                            RefreshOnClose = true
                        },
                        new ButtonLink(SavePipelinePage.BuildUrl(this.PipelineId, this.ApplicationId), "Review Changes") { Class = "button solid green" }
                    )
                )
                {
                    // The box is shown only for an existing pipeline whose working copy has
                    // changed. A new pipeline gets the create box instead.
                    Visible = RaftPipelineInfo.Exists && this.WorkingPipelineChanged
                }
            );
        }
        /// <summary>
        /// Reads the working copy, not the stored pipeline. A null or empty description shows an
        /// italic "none". The color swatch uses the color as background, with text color from
        /// WUtil.GetContrastingTextColor, and reads "none" when Color is null.
        /// </summary>
        private void CreatePipelineDetails()
        {
            var pipeline = this.WorkingPipeline;

            // Closing the details modal re-renders only this div, plus the warning that Update
            // adds.
            this.divPipelineDetails.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Pipeline Details",
                        new ModalHyperLink(EditPipelineDetailsPage.BuildUrl(this.PipelineId), "edit details")
                        {
                            UpdateOnClose = this.Update(this.divPipelineDetails)
                        }
                    ),
                    new StyledTable(
                        new StyledTableRow("Name", pipeline.Name),
                        !string.IsNullOrEmpty(pipeline.Description)
                            ? new StyledTableRow("Description", pipeline.Description)
                            : new StyledTableRow("Description", new I("none")),
                        new StyledTableRow("Color", new Span() { Style = "background-color: " + pipeline.Color + "; color: " + WUtil.GetContrastingTextColor(pipeline.Color), Class = "color-box", InnerText = pipeline.Color ?? "none" }),
                        this.RaftPipelineInfo.Exists
                            ? new StyledTableRow(
                                "Last Modified",
                                WUtil.FormatFriendlyUserActionTime(this.RaftPipelineInfo.ModifiedByUser, this.RaftPipelineInfo.LastWriteTime.DateTime, DateTimeFormat.Friendly)
                            )
                            : new StyledTableRow("Last Modified", new I("new pipeline"))
                    )
                )
            );
        }
        /// <summary>
        /// Lists pipeline-level variables. The add link, the per-row name links and the delete
        /// buttons are all hidden unless CanManage holds. A variable marked Sensitive shows
        /// "hidden" instead of its value.
        /// </summary>
        private void CreatePipelineVariables()
        {
            // The delete button passes a null stage name, which DeleteVariable treats as a
            // pipeline-level variable. Link text comes from GetVarName rather than the raw
            // dictionary key.
            this.divPipelineVariables.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Pipeline Variables",
                        new ModalHyperLink(EditPipelineVariablePage.BuildUrl(this.PipelineId, null, null), "add variable")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.Update(this.divPipelineVariables)
                        }
                    ),
                    new StyledTable(
                        this.WorkingPipeline.Variables.Keys.Select(
                            varName => new StyledTableRow(
                                new ModalHyperLink(EditPipelineVariablePage.BuildUrl(this.PipelineId, varName, null), this.GetVarName(varName)) { Visible = this.CanManage, UpdateOnClose = this.Update(this.divPipelineVariables) },
                                !this.WorkingPipeline.Variables[varName].Sensitive ? (Element)new Span(this.WorkingPipeline.Variables[varName].Value) : new I("hidden"),
                                new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeleteVariable, this.PipelineId.ToString(), varName, (string)null), "Are you sure you want to delete this variable?") { Visible = this.CanManage, UpdateOnClose = this.Update(this.divPipelineVariables) })
                            )
                        )
                    ),
                    new Div("There are no variables defined at the pipeline-level.") { Visible = !this.WorkingPipeline.Variables.Any() }
                )
            );
        }
        /// <summary>
        /// Adding a stage creates a whole new panel, so the add link refreshes the timeline and all
        /// stage panels through UpdateAllStages, not a single section.
        /// </summary>
        private void CreatePipelineStageTimeline()
        {
            this.divPipelineStagesTimeline.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Pipeline Stages",
                        new ModalHyperLink(EditStagePage.BuildUrl(this.PipelineId, null), "add stage")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.UpdateAllStages()
                        }
                    ),
                    new PipelineTimeline(this.WorkingPipeline)
                )
            );
        }
        /// <summary>
        /// Builds one panel per stage, in the order of WorkingPipeline.Stages.
        /// </summary>
        private void CreateAllPipelineStages()
        {
            foreach (var stage in this.WorkingPipeline.Stages)
                this.divAllPipelineStages.Controls.Add(BuildPipelineStageDiv(stage));
        }
        /// <summary>
        /// Each stage gets its own set of nine section divs. A refresh directive that names one of
        /// them re-renders only that section of this stage, together with the timeline and the
        /// warning.
        /// </summary>
        private Element BuildPipelineStageDiv(PipelineStage stage)
        {
            // Wraps the whole stage. The manual-approval delete buttons name this div, so deleting
            // an approval redraws the entire stage panel.
            var divContents = new Div();
            var divStageDetails = new Div();
            var divUserApprovals = new Div();
            var divStageVariables = new Div();
            var divDeploymentWindows = new Div();
            var divAutomatedChecks = new Div();
            var divPreDeploymentSteps = new Div();
            var divDeploymentTargets = new Div();
            var divPostDeploymentSteps = new Div();

            // Editing stage details refreshes all stage panels. A null AllowMultipleActiveBuilds
            // reads as false through GetValueOrDefault and shows "Disabled".
            divStageDetails.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Stage Details",
                        new ModalHyperLink(EditStagePage.BuildUrl(this.PipelineId, stage.Name), "edit")
                        {
                            UpdateOnClose = this.UpdateAllStages()
                        }
                    ),
                    new StyledTable(
                        new StyledTableRow("Name", stage.Name),
                        !string.IsNullOrEmpty(stage.Description)
                            ? new StyledTableRow("Description", stage.Description)
                            : new StyledTableRow("Description", new I("none")),
                        new StyledTableRow("Auto-deploy", stage.AutoPromote ? "Enabled: automatically schedule deployment to the next stage when a build enters this stage" : "Disabled: require manual promotion to the next stage"),
                        new StyledTableRow("Multiple active builds", stage.AllowMultipleActiveBuilds.GetValueOrDefault() ? "Enabled" : "Disabled"),
                        new StyledTableRow("Execution mode", stage.TargetExecutionMode)
                    )
                )
            );


            // Issue status is chosen in order. Closed wins regardless of Statuses. Otherwise an
            // empty status list means no requirement, and a non-empty list is joined, so
            // ["Resolved", "Verified"] shows "All issues must be in status: Resolved, Verified".
            // Tests map AllPassing and AllPassingOrInclusive to requirements, and any other value
            // to none.
            AutomatedChecks ac = stage.Gate.AutomatedChecks;
            // The "Custom Requirements" container is hidden when the stage has no automatic
            // approvals. Each row's edit link and delete button carry the row's position i in
            // AutomaticApprovals.
            divAutomatedChecks.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Automated Checks",
                        new ActionButtonContainer(
                            new ModalHyperLink(EditAutomatedChecksPage.BuildUrl(this.PipelineId, stage.Name), "edit")
                            {
                                Visible = this.CanManage,
                                UpdateOnClose = this.UpdateStage(divAutomatedChecks)
                            }
                        )
                    ),
                    new StyledTable(
                        new StyledTableRow("Issue Status", ac.Issues.Closed ? (InfoBlock)new InfoBlock("All issues must be closed") { BlockType = InfoBlockType.Success, Solid = false } : !ac.Issues.Statuses.Any() ? (InfoBlock)new InfoBlock("No issue status requirements") { BlockType = InfoBlockType.Information, Solid = false } : new InfoBlock("All issues must be in status: ", string.Join(", ", ac.Issues.Statuses)) { BlockType = InfoBlockType.Success, Solid = false }),
                        new StyledTableRow("Test Status", ac.Tests == UnitTestRequirements.AllPassing ? (InfoBlock)new InfoBlock("All tests must pass") { BlockType = InfoBlockType.Success, Solid = false } : (ac.Tests == UnitTestRequirements.AllPassingOrInclusive ? (InfoBlock)new InfoBlock("No unit tests must fail") { BlockType = InfoBlockType.Success, Solid = false } : new InfoBlock("No test requirements") { BlockType = InfoBlockType.Information, Solid = false })),
                        new StyledTableRow("Variable Values", ParseVars(ac.Variables))
                    )
                ),
                new TitledContainer("Custom Requirements", new StyledTable(stage.Gate.AutomaticApprovals.Select((a, i) => new StyledTableRow(new ModalHyperLink(EditPromotionRequirementPage.BuildUrl(this.PipelineId, stage.Name, i, null), a.GetDescription().ToString()), new StyledTableCell(new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeletePromotionRequirement, this.PipelineId.ToString(), stage.Name, i)) { UpdateOnClose = this.UpdateStage(divAutomatedChecks) }))))))
                { Visible = stage.Gate.AutomaticApprovals.Any() }
            );

            // User and group approvals are numbered from 0 in separate lists. The bool passed to
            // the edit page and to DeleteManualApproval picks the list, so user index 0 and group
            // index 0 are different entries.
            divUserApprovals.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Manual Approvals",
                        new ModalHyperLink(
                            EditManualApprovalPage.BuildUrl(this.PipelineId, stage.Name, null, false),
                            "add manual approval"
                        )
                        {
                            UpdateOnClose = this.UpdateStage(divUserApprovals)
                        }
                    ),
                    new StyledTable(
                        stage.Gate.UserApprovals.Select(
                            (u, i) => new StyledTableRow(
                                new StyledTableCell(
                                    new ModalHyperLink(
                                        EditManualApprovalPage.BuildUrl(this.PipelineId, stage.Name, i, false),
                                        u.Description
                                    )
                                )
                                {
                                    Class = "user"
                                },
                                new StyledTableCell(
                                    new ActionButtonContainer(
                                        new SmallDeleteActionButton(
                                            ActionHandlerDirective.Create(DeleteManualApproval, this.PipelineId.ToString(), stage.Name, false, i)
                                        )
                                        {
                                            // Unlike the add link, which refreshes only the
                                            // approvals section, this delete button redraws the
                                            // whole stage through divContents.
                                            UpdateOnClose = this.UpdateStage(divContents)
                                        }
                                    )
                                )
                            )
                        ),
                        stage.Gate.GroupApprovals.Select(
                            (g, i) => new StyledTableRow(
                                new StyledTableCell(
                                    new ModalHyperLink(
                                        EditManualApprovalPage.BuildUrl(this.PipelineId, stage.Name, i, true),
                                        g.Description
                                    )
                                )
                                {
                                    Class = "group"
                                },
                                new StyledTableCell(
                                    new ActionButtonContainer(
                                        new SmallDeleteActionButton(
                                            ActionHandlerDirective.Create(DeleteManualApproval, this.PipelineId.ToString(), stage.Name, true, i)
                                        )
                                        {
                                            UpdateOnClose = this.UpdateStage(divContents)
                                        }
                                    )
                                )
                            )
                        )
                    ),
                    new Div("There are no manual approvals required to enter this stage.") { Visible = !stage.Gate.UserApprovals.Any() && !stage.Gate.GroupApprovals.Any() }
                )
                {
                    // The empty-list message appears only when both the user and the group
                    // approval lists are empty.
                    Class = "manual-approvals"
                }
            );

            // Works like the pipeline-level variable table, but passes the stage name, so the edit
            // page and DeleteVariable act on this stage's own Variables.
            divStageVariables.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Pipeline Stage Variables",
                        new ModalHyperLink(EditPipelineVariablePage.BuildUrl(this.PipelineId, null, stage.Name), "add variable")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.UpdateStage(divStageVariables)
                        }
                    ),
                    new StyledTable(
                        stage.Variables.Keys.Select(
                            varName => new StyledTableRow(
                                new ModalHyperLink(EditPipelineVariablePage.BuildUrl(this.PipelineId, varName, stage.Name), GetStageVarName(varName)) { Visible = this.CanManage, UpdateOnClose = this.UpdateStage(divStageVariables) },
                                !stage.Variables[varName].Sensitive ? (Element)new Span(stage.Variables[varName].Value) : new I("hidden"),
                                new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeleteVariable, this.PipelineId.ToString(), varName, stage.Name), "Are you sure you want to delete this variable?") { Visible = this.CanManage, UpdateOnClose = this.UpdateStage(divStageVariables) })
                            )
                        )
                    ),
                    new Div("There are no variables defined on this stage.") { Visible = !stage.Variables.Any() }
                )
            );

            // Each row renders the window description twice, once as a modal link and once as
            // plain HTML. The CanManage check makes exactly one of them visible. With no windows,
            // the stage says deployment may happen at any time.
            divDeploymentWindows.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Deployment Windows",
                        new ModalHyperLink(EditDeploymentWindowPage.BuildUrl(this.PipelineId, stage.Name, null), "add window")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.UpdateStage(divDeploymentWindows)
                        }
                    ),
                    new StyledTable(
                        stage.Gate.DeploymentWindows.Select(
                            (window, i) => new StyledTableRow(
                                new ModalHyperLink
                                {
                                    Href = EditDeploymentWindowPage.BuildUrl(this.PipelineId, stage.Name, i),
                                    InnerHtml = window.GetDescription().ToHtml(),
                                    UpdateOnClose = this.UpdateStage(divDeploymentWindows),
                                    Visible = this.CanManage
                                },
                                new LiteralHtml(window.GetDescription().ToHtml()) { Visible = !this.CanManage },
                                new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeleteDeploymentWindow, this.PipelineId.ToString(), stage.Name, i), "Are you sure you want to delete this deployment window?") { Visible = this.CanManage, UpdateOnClose = this.UpdateStage(divDeploymentWindows) })
                            )
                        )
                    ),
                    new Div("Deployment to this stage may occur at any time.") { Visible = !stage.Gate.DeploymentWindows.Any() }
                )
            );

            // Each pre-deployment entry is a script string that BuildPreDeploymentStepDescription
            // parses for display. Delete buttons remove by the row index.
            divPreDeploymentSteps.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Pre-deployment Steps",
                        new ModalHyperLink(EditPrePostDeploymentStepPage.BuildUrl(this.PipelineId, stage.Name, true), "add step")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.UpdateStage(divPreDeploymentSteps)
                        }
                    ),
                    new StyledTable(
                        stage.PreDeploymentSteps.Select(
                            (step, i) => new StyledTableRow(
                                BuildPreDeploymentStepDescription(step, i),
                                new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeletePreDeploymentStep, this.PipelineId.ToString(), stage.Name, i), "Are you sure you want to delete this step?") { Visible = this.CanManage, UpdateOnClose = this.UpdateStage(divPreDeploymentSteps) })
                            )
                        )
                    ),
                    new Div("No pre-deployment steps.") { Visible = !stage.PreDeploymentSteps.Any() }
                )
            );
            // In Sequential execution mode, each target is prefixed with its 1-based position. For
            // i = 0, i + 1 is added first as integers and then joined to " ", giving "1 ". The
            // server part comes from GetServerContextHtml.
            divDeploymentTargets.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Deployment Targets",
                        new ModalHyperLink(EditTargetPage.BuildUrl(this.PipelineId, stage.Name, null), "add target")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.UpdateStage(divDeploymentTargets)
                        }
                    ),
                    new StyledTable(
                        stage.Targets.Select(
                            (target, i) => new StyledTableRow(
                                new StyledTableCell(
                                    new Span(target.EnvironmentName)
                                    {
                                        Class = "button solid grey small",
                                        Visible = !string.IsNullOrEmpty(target.EnvironmentName)
                                    }
                                )
                                {
                                    // The environment column appears for every row only when at
                                    // least one target has an environment name. Inside it, each
                                    // badge is hidden for targets whose name is empty.
                                    Visible = stage.Targets.Any(t => !string.IsNullOrEmpty(t.EnvironmentName))
                                },
                                new StyledTableCell(
                                    new Span((stage.TargetExecutionMode == TargetExecutionMode.Sequential ? i + 1 + " " : null))
                                    {
                                        Visible = (stage.TargetExecutionMode == TargetExecutionMode.Sequential),
                                    },
                                    new PlanHyperlink(target.ScriptId, this.PipelineId.ApplicationId),
                                    " to ",
                                    GetServerContextHtml(target)
                                ),
                                new StyledTableCell(
                                    new ActionButtonContainer(
                                        new ModalHyperLink(EditTargetPage.BuildUrl(this.PipelineId, stage.Name, i), "edit")
                                        {
                                            UpdateOnClose = this.UpdateStage(divDeploymentTargets)
                                        },
                                        " | ",
                                        new ActionHyperLink(ActionHandlerDirective.Create(DeleteTarget, this.PipelineId.ToString(), stage.Name, i), "delete")
                                        {
                                            ConfirmationMessage = "Are you sure you want to delete this deployment target?",
                                            UpdateOnClose = this.UpdateStage(divDeploymentTargets)
                                        }
                                    )
                                    {
                                        // The whole edit/delete container for a target is hidden
                                        // when CanManage doesn't hold.
                                        Visible = this.CanManage
                                    }
                                )
                            )
                        )
                    ),
                    new Div("There are no deployment targets for this stage.") { Visible = !stage.Targets.Any() }
                )
            );

            // Post-deployment steps and event listeners are kept in two tables, each indexed from
            // 0 on its own. The empty message appears only when both lists are empty.
            divPostDeploymentSteps.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Post-deployment Steps",
                        new ModalHyperLink(EditPrePostDeploymentStepPage.BuildUrl(this.PipelineId, stage.Name, false), "add step")
                        {
                            Visible = this.CanManage,
                            UpdateOnClose = this.UpdateStage(divPostDeploymentSteps)
                        }
                    ),
                    new StyledTable(
                        stage.PostDeploymentSteps.Select(
                            (step, i) => new StyledTableRow(
                                BuildPostDeploymentStepDescription(step, i),
                                new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeletePostDeploymentStep, this.PipelineId.ToString(), stage.Name, i), "Are you sure you want to delete this step?") { Visible = this.CanManage, UpdateOnClose = this.UpdateStage(divPostDeploymentSteps) })
                            )
                        )
                    ),
                    new StyledTable(
                        stage.PostDeploymentEventListeners.Select(
                            (evtlist, i) => new StyledTableRow(
                                new ModalHyperLink(new LiteralHtml(evtlist.GetCustomDescription().ToHtml())) { Href = EditPrePostEventListenerPage.BuildUrl(this.PipelineId, stage.Name, i), UpdateOnClose = this.UpdateStage(divPostDeploymentSteps) },
                                new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create(DeletePostDeploymentEventListener, this.PipelineId.ToString(), stage.Name, i), "Are you sure you want to delete this event listener?") { Visible = this.CanManage, UpdateOnClose = this.UpdateStage(divPostDeploymentSteps) })
                            )
                        )
                    ),
                    new Div("No post-deployment steps.") { Visible = !stage.PostDeploymentSteps.Any() && !stage.PostDeploymentEventListeners.Any() }
                )
            );

            // The left column holds details, approvals, windows and variables. The right column
            // holds checks, pre-steps, targets and post-steps. The container title is the stage
            // name followed by " Stage".
            divContents.Controls.Add(
                new TitledContainer(
                    $"{stage.Name} Stage",
                    new TwoColumnContainer(
                        new Div(divStageDetails, divUserApprovals, divDeploymentWindows, divStageVariables),
                        new Div(divAutomatedChecks, divPreDeploymentSteps, divDeploymentTargets, divPostDeploymentSteps)
                    )
                )
                {

                    Class = "pipeline-stage"
                }
            );

            // The local functions below are placed after the return. They capture stage and the
            // section divs, which lets the lambdas above call them.
            return divContents;

            // define methods and local functions
            string GetStageVarName(string key) => Privobex.BuildMaster.Util.Variables.ExtractVariableData(key, stage.Variables[key].Value).Name.ToString();

            // If PrePostScript.Parse or the description step throws, the row shows an error block
            // with the exception message in place of the link, and the other rows still render.
            ISimpleControl BuildPreDeploymentStepDescription(string script, int index)
            {
                try
                {
                    return new ModalHyperLink(
                        new LiteralHtml(PrePostScript.Parse(script).GetDescription().ToHtml())
                    )
                    {
                        // The true argument selects the pre-deployment list, and index selects the
                        // step within it. Closing the modal re-renders only the pre-deployment
                        // section.
                        Href = EditPrePostDeploymentStepPage.BuildUrl(this.PipelineId, stage.Name, true, index),
                        UpdateOnClose = this.UpdateStage(divPreDeploymentSteps)
                    };
                }
                catch (Exception ex)
                {
                    return InfoBlock.Error(ex.Message);
                }
            }
            // Mirrors the pre-deployment builder, but passes false for the post-deployment list
            // and refreshes the whole page on close instead of doing a partial update.
            ISimpleControl BuildPostDeploymentStepDescription(PipelinePostDeploymentStep step, int index)
            {
                try
                {
                    return new ModalHyperLink(
                        new LiteralHtml(PrePostScript.Parse(step.Script).GetDescription().ToHtml())
                    )
                    {
                        Href = EditPrePostDeploymentStepPage.BuildUrl(this.PipelineId, stage.Name, false, index),
                        RefreshOnClose = true
                    };
                }
                catch (Exception ex)
                {
                    return InfoBlock.Error(ex.Message);
                }
            }
            ISimpleControl ParseVars(string v)
            {
                // Null, empty or whitespace-only input means no variable requirements.
                if (string.IsNullOrWhiteSpace(v))
                    return new InfoBlock("No variable value requirements") { BlockType = InfoBlockType.Information, Solid = false };

                try
                {
                    // Splits the text into lines on CRLF, CR or LF, dropping empty lines, then
                    // splits each line at its first '=' only. "Env=Prod\nKey=a=b" becomes two
                    // items, "Env = Prod" and "Key = a=b".
                    return new Ul(v.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(v2 => v2.Split(new[] { '=' }, 2)).Select(l => new Li(new InfoBlock(l[0] + " = " + l[1]) { BlockType = InfoBlockType.Success, Solid = false })));
                }
                catch (Exception ex)
                {
                    // Any exception becomes a solid error block, with the exception message placed
                    // in its title attribute for hover text.
                    var ib = new InfoBlock("Error parsing variable requirements") { BlockType = InfoBlockType.Error, Solid = true };
                    ib.Attributes.Add("title", ex.Message);
                    return ib;
                }
            }
        }

        /// <summary>
        /// Shared path for every Ajax edit. It parses the id, checks ManagePipelines for the parsed
        /// application, then loads the working pipeline, applies the edit and saves it, in that
        /// order.
        /// </summary>
        private static void EditWorkingPipeline(string id, Action<Pipeline> editAction)
        {
            var raftFilePath = RaftItemId.Parse(id);

            // The privilege check runs before the working pipeline is loaded, edited or saved.
            UserContext.Current.ValidatePrivileges(new ScopedTask(BuildMasterSecuredTask.ManagePipelines, raftFilePath.ApplicationId));

            var pipeline = GetWorkingPipeline(raftFilePath);
            editAction(pipeline);
            SaveWorkingPipeline(raftFilePath, pipeline);
        }
        private static void EditWorkingPipelineStage(string id, string stageName, Action<PipelineStage> editAction)
        {
            PipelineOverviewPage.EditWorkingPipeline(id, pipeline =>
            {
                // The null-conditional means a null pipeline yields a null stage. When the stage
                // is missing, the edit is skipped, but EditWorkingPipeline still goes on to its
                // save call.
                var stage = pipeline?.TryGetStage(stageName);
                if (stage != null)
                    editAction(stage);
            });
        }
        

        /// <summary>
        /// The group flag chooses between GroupApprovals and UserApprovals, and index is the
        /// position within the chosen list, as it was rendered.
        /// </summary>
        [AjaxMethod]
        private static void DeleteManualApproval(string id, string stageName, bool group, int index)
        {
            if (group)
                EditWorkingPipelineStage(id, stageName, s => s.Gate.GroupApprovals.RemoveAt(index));
            else
                EditWorkingPipelineStage(id, stageName, s => s.Gate.UserApprovals.RemoveAt(index));
        }
        /// <summary>
        /// Each of these delete methods removes the item at the index the row carried when it was
        /// rendered. Later items then shift down by one, which is why the buttons re-render their
        /// section rather than keep stale indexes.
        /// </summary>
        [AjaxMethod]
        private static void DeletePromotionRequirement(string id, string stageName, int index)
        {
            EditWorkingPipelineStage(id, stageName, s => s.Gate.AutomaticApprovals.RemoveAt(index));
        }
        [AjaxMethod]
        private static void DeleteDeploymentWindow(string id, string stageName, int index)
        {
            EditWorkingPipelineStage(id, stageName, s => s.Gate.DeploymentWindows.RemoveAt(index));
        }
        [AjaxMethod]
        private static void DeletePreDeploymentStep(string id, string stageName, int index)
        {
            EditWorkingPipelineStage(id, stageName, s => s.PreDeploymentSteps.RemoveAt(index));
        }
        [AjaxMethod]
        private static void DeletePostDeploymentStep(string id, string stageName, int index)
        {
            EditWorkingPipelineStage(id, stageName, s => s.PostDeploymentSteps.RemoveAt(index));
        }
        [AjaxMethod]
        private static void DeletePostDeploymentEventListener(string id, string stageName, int index)
        {
            EditWorkingPipelineStage(id, stageName, s => s.PostDeploymentEventListeners.RemoveAt(index));
        }
        [AjaxMethod]
        private static void DeleteTarget(string id, string stageName, int index)
        {
            EditWorkingPipelineStage(id, stageName, s => s.Targets.RemoveAt(index));
        }
        [AjaxMethod]
        private static void DeleteVariable(string id, string variableName, string stageName)
        {
            // A null, empty or whitespace stage name targets the pipeline's own variables. The p?.
            // skips the removal when no pipeline was loaded.
            if (string.IsNullOrWhiteSpace(stageName))
                EditWorkingPipeline(id, p => p?.Variables.Remove(variableName));
            else
                EditWorkingPipelineStage(id, stageName, s => s.Variables.Remove(variableName));
        }

        /// <summary>
        /// Always appends the unsaved-changes div to the given targets, so a single edit refreshes
        /// both the edited section and the warning.
        /// </summary>
        private PartialRenderDirective Update(params Element[] el)
        {
            return PartialRenderDirective.MultipleTargets(el.Concat(new Element[] { this.divUnsavedWarning }).ToArray());
        }
        /// <summary>
        /// Refreshes the timeline, every stage panel and the warning together. It is used where a
        /// whole stage can appear or change.
        /// </summary>
        private PartialRenderDirective UpdateAllStages()
        {
            return PartialRenderDirective.MultipleTargets(this.divPipelineStagesTimeline, this.divAllPipelineStages, this.divUnsavedWarning);
        }
        /// <summary>
        /// Adds the timeline and the warning to the given sections. For example,
        /// UpdateStage(divDeploymentWindows) re-renders that section, divPipelineStagesTimeline and
        /// divUnsavedWarning.
        /// </summary>
        private PartialRenderDirective UpdateStage(params Element[] el)
        {
            return this.Update(el.Concat(new Element[] { this.divPipelineStagesTimeline, this.divUnsavedWarning }).ToArray());
        }

        /// <summary>
        /// Link text comes from ExtractVariableData applied to the key and the stored value, not
        /// from the raw key.
        /// </summary>
        private string GetVarName(string key) => Privobex.BuildMaster.Util.Variables.ExtractVariableData(key, this.WorkingPipeline.Variables[key].Value).Name.ToString();

        /// <summary>
        /// Describes where a target deploys, based on its DefaultServerContext. Any value not
        /// listed below shows "(none)".
        /// </summary>
        internal static Element GetServerContextHtml(PipelineStageTarget target)
        {
            switch (target.DefaultServerContext)
            {
                case DefaultTargetServerContext.RoleAsPool:
                    // Only the first role name is shown. With no roles, FirstOrDefault returns
                    // null, which concatenates as empty text and gives "(any from )".
                    return new Span("(any from " + target.ServerRoleNames.FirstOrDefault() + ")");
                case DefaultTargetServerContext.Specific:
                    // More than two servers collapse into a count, so three servers show "(3
                    // servers)". Two or fewer are listed, as in "web1, web2".
                    return target.ServerNames.Count > 2 ? new Span("(", target.ServerNames.Count, " servers)") : new Span(string.Join(", ", target.ServerNames));
                case DefaultTargetServerContext.AllInEnvironment:
                    return new I("(all in ", target.EnvironmentName, ")");
                case DefaultTargetServerContext.RolesAndEnvironment:
                    // Renders one orange badge per role name inside a small inline container.
                    return new Span(target.ServerRoleNames.Select(name => new Span() { Class = "button solid orange default-hovered", InnerText = name })) { Class = "inline-button-container small role-container" };
                default:
                    return new I("(none)");
            }
        }

        /// <summary>
        /// Adds one Timeline4Item per stage, in pipeline order, under the CSS class
        /// "pipeline-timeline".
        /// </summary>
        private class PipelineTimeline : Timeline4
        {
            public PipelineTimeline(Pipeline pipeline)
            {
                this.CustomClass = "pipeline-timeline";

                foreach (var stage in pipeline.Stages)
                {
                    var item = new Timeline4Item(pipeline, stage);
                    this.Add(item);
                }
            }
        }
    }
}
