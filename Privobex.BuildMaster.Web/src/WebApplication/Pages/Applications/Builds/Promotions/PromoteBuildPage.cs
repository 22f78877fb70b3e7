/*
 * Modal page that deploys, or promotes, one build of an application release to a named pipeline
 * stage, optionally forcing it past unmet requirements. A lazily built ContextInfo holds the
 * build, release, pipeline, stage, target environment ids and any scheduled promotion, and both
 * ValidatePrivileges and CreateChildControls read it. When the build may be promoted, the page
 * shows time, variables, notes and approvals, and its button creates the promotion, optionally one
 * deployment, then runs the requirement verifier and redirects. Otherwise it explains why and
 * offers force or schedule links to users who may force builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.ListVariableSources;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions
{
    [PageTitle("Deploy Build")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.PromoteBuild)]
    [Tag("builds")]
    [Tag("promotions")]
    [CanonicalUrl("/builds/promote")]
    internal sealed class PromoteBuildPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Deferred so the database is read only when first needed and only once per page instance,
        /// whichever of the two callers asks first.
        /// </summary>
        private readonly Lazy<ContextInfo> getContext;

        public PromoteBuildPage()
        {
            this.getContext = new Lazy<ContextInfo>(this.GetContext);
        }

        [QueryStringArgument]
        public int ApplicationId { get; set; }
        [QueryStringArgument]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument]
        public string BuildNumber { get; set; }
        [QueryStringArgument]
        public string PipelineStage { get; set; }
        /// <summary>
        /// Only an explicit true counts as forcing; null and false both mean a normal deployment.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        public bool? Force { get; set; }
        /// <summary>
        /// The blocked view links back here with force set to true, so a forced request is just
        /// this page with Force=true.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber, string pipelineStage, bool? force = null)
        {
            return HttpArgumentProvider.BuildUrl<PromoteBuildPage>(Arg("ApplicationId", applicationId), Arg("ReleaseNumber", releaseNumber), Arg("BuildNumber", buildNumber), Arg("PipelineStage", pipelineStage), Arg("Force", force));
        }

        protected override void CreateChildControls()
        {
            var context = this.getContext.Value;
            var model = new DataModels.BuildModel(context.Build);

            var ctlExecutionTimePicker = new ExecutionTimePicker(showDoNotExecute: true);
            var targetEnvironments = context.Stage.Targets.ToList();

            var txtPromotionNotes = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                DefaultText = "None",
                Rows = 4
            };

            string reason = null;
            // Forcing skips the CanPromote check entirely, so reason stays null in that case;
            // otherwise reason receives the text shown in the info box.
            bool canPromote = this.Force == true || model.CanPromote(this.PipelineStage, out reason);
            bool canForce = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ForceBuild, applicationId: this.ApplicationId);
            // A forced request from a user without ForceBuild rights on this application is
            // refused outright instead of being rendered.
            if (this.Force == true && !canForce)
                throw new SecurityException("You are not authorized to force builds.");

            var btnBuild = new PostBackButtonLink
            {
                InnerText = this.Force == true ? "Force Build" : "Deploy Build",
                Visible = canPromote && (this.Force != true || canForce)
            };

            // The deployment variables come from the release's template (else the application's
            // default template).
            var vars = VariablesPrompt.ForPromotion(model, this.PipelineStage);

            btnBuild.Click += (s, e) =>
            {
                // Page validators must pass before anything is written.
                if (!this.IsValid)
                    return;

                // If the build already has a promotion to this stage still awaiting or running its
                // deployment, for example from a double submit or another user, the dialog just
                // closes, so no second promotion is created. A failed or completed one is deployed
                // again under a new promotion.
                if (DB.Builds_GetPromotions(context.Build.Build_Id).Where(p => string.Equals(p.PipelineStage_Name, this.PipelineStage, StringComparison.OrdinalIgnoreCase) && (p.PromotionStatus_Name == Domains.PromotionStatus.AwaitingExecution || p.PromotionStatus_Name == Domains.PromotionStatus.Executing)).FirstOrDefault() != null)
                {
                    this.CloseModalWindow();
                    return;
                }

                // The promotion record is created before any deployment so that its id can be
                // handed to DeployBuild or to Builds_CompletePromotion.
                int promotionId = model.PromoteBuild(
                    stageName: this.PipelineStage,
                    comments: txtPromotionNotes.Text.Trim(),
                    force: this.Force ?? false
                );

                IList<int> executionIds;

                // A chosen start time produces exactly one deployment; with no start time the list
                // stays empty.
                if (ctlExecutionTimePicker.SelectedExecutionStartTime != null)
                {
                    executionIds = new[] { model.DeployBuild(
                        promotionId: promotionId,
                        variables: vars.Variables,
                        startDate: ctlExecutionTimePicker.SelectedExecutionStartTime
                    ) };
                }
                else
                {
                    executionIds = new int[0];
                    // Advanced without a deployment: the stage counts as completed, so the build can go on to the next.
                    if (ctlExecutionTimePicker.DoNotExecute)
                        DB.Builds_CompletePromotion(promotionId, Domains.PromotionStatus.Completed, null);
                }

                // Runs after the promotion exists so the verifier sees the new record, whichever
                // branch was taken above.
                ServiceUtil.RunPromotionRequirementVerifierExecuter(context.Build.Build_Id);

                // Only an immediate start that produced an execution goes to the live execution
                // page; scheduled or skipped deployments return to the build overview.
                if (ctlExecutionTimePicker.ExecuteImmediately && executionIds.Count > 0)
                {
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionIds[0]));
                }
                else
                {
                    this.CloseModalWindow(BuildOverviewPage.BuildUrl(context.Build));
                }
            };

            var ctlApprovals = new ManualApprovalChecklist(model, context.Stage);

            // Built from the query-string values, so application Web, release 1.2, build 5 and
            // stage Test give "Deploy Web 1.2 Build 5 to Test".
            this.Title = "Deploy " + context.Build.Application_Name + " " + this.ReleaseNumber + " Build " + this.BuildNumber + " to " + this.PipelineStage;

            // When promotion is blocked, the page shows the reason and the approvals instead of
            // the form and returns early, so the deploy button is never added.
            if (!canPromote)
            {
                // The box is a warning when nothing is scheduled and informational when a
                // scheduled promotion exists; the same test picks which of the first two
                // paragraphs is visible.
                this.MainContent.Add(new ISimpleControl[]
                {
                    new InfoBox(
                        this.Force == true ? InfoBoxType.Error : (context.ScheduledPromotion == null ? InfoBoxType.Warning : InfoBoxType.Information),
                        new P
                        {
                            InnerText = "Build " + this.BuildNumber + " cannot be " + (this.Force == true ? "forced" : "deployed") + " at this time:",
                            Visible = context.ScheduledPromotion == null
                        },
                        new P
                        {
                            InnerText = GetScheduledPromotionMessage(context.ScheduledPromotion),
                            Visible = context.ScheduledPromotion != null
                        },
                        new P
                        {
                            InnerText = reason
                        }
                    ),
                    ctlApprovals,
                    new ActionButtonContainer(
                        new LeftAlignedButtonContainer(
                            new ButtonLink
                            {
                                InnerText = "Force Build to " + this.PipelineStage,
                                Class = "button solid orange",
                                Href = PromoteBuildPage.BuildUrl(this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.PipelineStage, force: true),
                                Visible = canForce && this.Force != true
                            }
                        ),
                        new ButtonLink
                        {
                            InnerText = "Schedule Deployment",
                            Href = SchedulePromotionPage.BuildUrl(this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.PipelineStage),
                            Visible = canForce && this.Force != true && context.ScheduledPromotion == null
                        },
                        new CloseModalButtonLink()
                    )
                });

                return;
            }

            this.MainContent.Add(new ISimpleControl[]
            {
                (new SlimFormField("Deployment time:", ctlExecutionTimePicker)),
                (new SlimFormField("Variables:", vars) { Visible = vars.HasVariables }),
                (new SlimFormField("Deployment notes:", txtPromotionNotes)),
                ctlApprovals,
                new ActionButtonContainer(btnBuild, new CloseModalButtonLink())
            });
        }

        /// <summary>
        /// Opens one database context for all lookups and disposes it before returning. A missing
        /// build, a missing pipeline or a stage name the pipeline lacks each throws, and First() on
        /// the release throws if no extended release row comes back.
        /// </summary>
        private ContextInfo GetContext()
        {
            using (var db = new DB.Context())
            {
                var build = db.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber);
                if (build == null)
                    throw new ArgumentException("Invalid build.");

                var release = db.Releases_GetRelease(build.Application_Id, build.Release_Number).Releases_Extended.First();

                var pipeline = new DataModels.BuildModel(build).Pipeline;
                if (pipeline == null)
                    throw new InvalidOperationException("Release has no pipeline.");
                var stage = pipeline.Stages.TryGetStage(this.PipelineStage);
                if (stage == null)
                    throw new InvalidOperationException("Invalid pipeline stage.");

                // Maps each stage target to the id of the environment with the same name, ignoring
                // case, and drops targets with no matching environment; targets Integration and
                // Production matching environments 3 and 7 give [3, 7].
                int[] envIds = stage.Targets
                    .Join(db.Environments_GetEnvironments(), t => t.EnvironmentName, e => e.Environment_Name, (t, e) => e.Environment_Id, StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                // Keeps only the first scheduled promotion for this build and stage, or null if
                // there is none.
                var scheduledPromotion = DB.Promotions_GetScheduled(this.ApplicationId, this.ReleaseNumber, this.BuildNumber, stage.Name, null).FirstOrDefault();

                return new ContextInfo(build, release, pipeline, stage, envIds, scheduledPromotion);
            }
        }
        /// <summary>
        /// With no resolved environments, the user needs PromoteBuild on the application alone;
        /// otherwise the right is checked for every target environment, so lacking it on any one
        /// fails.
        /// </summary>
        public void ValidatePrivileges()
        {
            var context = this.getContext.Value;
            if (context.TargetEnvironmentIds.Length == 0)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.PromoteBuild, applicationId: this.ApplicationId);
                return;
            }

            foreach (var eI in context.TargetEnvironmentIds)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.PromoteBuild, applicationId: this.ApplicationId, environmentId: eI);
        }

        /// <summary>
        /// Returns an empty string for null. A date already past leaves out the time, so the text
        /// only says the build will deploy once the gates are met; a future date adds "after" and
        /// the formatted UTC time.
        /// </summary>
        private static string GetScheduledPromotionMessage(BuildPromotionsScheduled_Extended scheduledPromotion)
        {
            if (scheduledPromotion == null)
                return string.Empty;

            var promotionOn = scheduledPromotion.PromoteOn_Date <= DateTime.UtcNow ? string.Empty : "after " + scheduledPromotion.PromoteOn_Date.FormatUtcDateTime();
            return $"Build {scheduledPromotion.Build_Number} will automatically deploy {promotionOn} once the following gate requirements are met:";
        }

        /// <summary>
        /// Read-only holder for everything GetContext loads, shared through the lazy field.
        /// </summary>
        private sealed class ContextInfo
        {
            public ContextInfo(Builds_Extended build, Releases_Extended release, Pipeline pipeline, PipelineStage stage, int[] environmentIds, BuildPromotionsScheduled_Extended scheduledPromotion)
            {
                this.Release = release;
                this.Build = build;
                this.Pipeline = pipeline;
                this.Stage = stage;
                this.TargetEnvironmentIds = environmentIds;
                this.ScheduledPromotion = scheduledPromotion;
            }
            public Releases_Extended Release { get; }
            public Builds_Extended Build { get; }
            public Pipeline Pipeline { get; }
            public PipelineStage Stage { get; }
            public int[] TargetEnvironmentIds { get; }
            public BuildPromotionsScheduled_Extended ScheduledPromotion { get; }
        }
    }
}
