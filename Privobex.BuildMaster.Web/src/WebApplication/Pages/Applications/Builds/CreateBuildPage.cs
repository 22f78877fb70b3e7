/*
 * Builds a modal form that creates a build for one application, optionally tied to an active
 * release and a pipeline named in the query string. CreateChildControlsAsync loads the active
 * releases and resolves the pipeline, either from the release or by choosing one, then decides
 * whether the new build may advance to that pipeline's first stage. Changing the release or
 * pipeline picker redirects back here with new query-string values, so every request rebuilds the
 * whole form from the URL. The Create button writes the build, and optionally its promotion and
 * deployment, inside one transaction, and reports failures in an inline error box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.Diagnostics;
using Privobex.Extensibility.ListVariableSources;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    /// <summary>
    /// The explicit ISecuredByApplication member below exposes the query-string ApplicationId to
    /// that interface as a nullable int.
    /// </summary>
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/builds/create")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReleaseCreate)]
    internal sealed class CreateBuildPage : BuildMasterSimplePage, ISecuredByApplication
    {
        [QueryStringArgument]
        public int ApplicationId { get; set; }
        /// <summary>
        /// ReleaseNumber and PipelineName may be absent; the pickers' redirects set one of them and
        /// clear the other.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string PipelineName { get; set; }

        int? ISecuredByApplication.ApplicationId => this.ApplicationId;

        /// <summary>
        /// The public overload never carries a pipeline name; only the pipeline picker's redirect
        /// passes one through the private overload.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null) => BuildUrl(applicationId, releaseNumber, null);
        private static string BuildUrl(int applicationId, string releaseNumber, string pipelineName)
        {
            return HttpArgumentProvider.BuildUrl<CreateBuildPage>(
                Arg(nameof(ApplicationId), applicationId),
                Arg(nameof(ReleaseNumber), releaseNumber),
                Arg(nameof(PipelineName), pipelineName)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            // This context serves the reads made while the form is built; the Create handler opens
            // its own context for its transaction.
            using var db = new DB.Context();

            var app = ApplicationCache.GetApplication(this.ApplicationId);
            // TryCreate can return null, so a default configuration stands in to keep ReleaseUsage
            // readable below.
            var appConfiguration = ApplicationConfiguration.TryCreate(app) ?? new ApplicationConfiguration();
            this.Title = "Create " + app.Application_Name + " Build";

            Releases_Extended release = null;
            PipelineLoadResults releasePipeline = default;
            PipelineStage firstStage = null;

            // Only active releases are loaded; the same list drives the empty-list check and the
            // release picker's options.
            var releases = await db.Releases_GetReleasesAsync(this.ApplicationId, ReleaseStatus.Active);
            // When the application requires releases and none is active, no form is built; the
            // link to create one passes RawUrl so the user can return here.
            if (appConfiguration.ReleaseUsage == ReleaseUsageSettings.Required && !releases.Any())
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBoxType.Comment,
                        new B("There are no active releases."),
                        new P("You need to ", new A(CreateOrEditReleasePage.BuildUrl(this.ApplicationId, null, this.Context.Request.RawUrl), "create a release"), " before you can create a build.")
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
            }
            else
            {
                // A given release number must match an active release, ignoring case, or the page
                // redirects to itself without a release, dropping the bad value.
                if (!string.IsNullOrEmpty(this.ReleaseNumber))
                {
                    release = releases.FirstOrDefault(r => string.Equals(this.ReleaseNumber, r.Release_Number, StringComparison.OrdinalIgnoreCase));
                    if (release == null || release.ReleaseStatus_Name != ReleaseStatus.Active)
                    {
                        this.Context.Response.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, null));
                        return;
                    }
                    else
                    {
                        // With a valid release the pipeline comes from that release; firstStage
                        // stays null if the pipeline did not load or has no stages.
                        releasePipeline = PipelineCache.GetPipeline(PipelineIdShim.FromData(release));
                        firstStage = releasePipeline.Pipeline?.Stages.FirstOrDefault();
                    }
                }

                var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

                // An empty build number is later turned into null and shown as "auto".
                var txtBuildNumber = new SimpleInput
                {
                    DefaultText = "auto",
                    MaxLength = 10
                };
                // selectedPipeline stays default whenever the release's pipeline exists, so it
                // only holds a value the user could pick.
                PipelineLoadResults selectedPipeline = default;
                if (!releasePipeline.Exists)
                {
                    // A pipeline is chosen here only when there is no release or the release's
                    // pipeline did not load.
                    var pipelines = PipelineCache.GetPipelinesAccessibleToApplication(this.ApplicationId, false, false);

                    if (!pipelines.Any())
                    {
                        this.MainContent.Add(
                            new InfoBox(
                                InfoBoxType.Comment,
                                new B("There are no active pipelines."),
                                new P("You need to ", new A(ListPipelinesPage.BuildUrl(this.ApplicationId, false), "create a pipeline") { Target = "_blank" }, " before you can create a build.")
                            ),
                            new ActionButtonContainer(new CloseModalButtonLink())
                        );
                        return;
                    }

                    // Choice order: the pipeline named in the query string, then the pipeline of
                    // the latest build (for ReleaseNumber, limited to one row), then the first
                    // accessible pipeline.
                    selectedPipeline = pipelines.FirstOrDefault(p => (p.PipelineId == PipelineIdShim.TryParse(this.ApplicationId, this.PipelineName)));
                    if (!selectedPipeline.Exists)
                    {
                        var latestBuild = (await db.Builds_GetBuildsSlimAsync(this.ApplicationId, this.ReleaseNumber, null, 1)).FirstOrDefault();
                        if (latestBuild != null)
                        {
                            selectedPipeline = pipelines.FirstOrDefault(p => p.PipelineId == PipelineIdShim.FromData(latestBuild));
                        }

                        if (!selectedPipeline.Exists)
                            selectedPipeline = pipelines.FirstOrDefault();
                    }

                    // The first stage comes from the chosen pipeline, so the auto-advance checks
                    // below follow whichever pipeline will be used.
                    firstStage = selectedPipeline.Pipeline?.Stages.FirstOrDefault();
                }

                var ddlPipeline = new PipelinePicker(this.ApplicationId, selectedPipeline.PipelineId);
                ddlPipeline.AutoPostBack = true;
                // Picking a pipeline reloads the page with only that pipeline name; an empty
                // selection becomes null, so the fallback order above picks again.
                ddlPipeline.SelectedValueChangedAsync = (_, __) =>
                {
                    this.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, null, AH.NullIf(ddlPipeline.SelectedValue, string.Empty)));
                    return PrivobexLib.NullTask;
                };

                var txtReleaseNumber = new ReleasePicker(releases)
                {
                    ApplicationId = this.ApplicationId,
                    OnlyActiveReleases = true,
                    ShowCreateOption = true,
                    ShowNoReleaseOption = appConfiguration.ReleaseUsage == ReleaseUsageSettings.Optional,
                    SelectedReleaseNumber = this.ReleaseNumber
                };
                txtReleaseNumber.AutoPostBack = true;
                // Picking a release reloads the page with that release and no pipeline name,
                // because the pipeline then follows the release.
                txtReleaseNumber.SelectedValueChangedAsync = (_, __) =>
                {
                    this.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, AH.NullIf(txtReleaseNumber.SelectedValue, string.Empty), null));
                    return PrivobexLib.NullTask;
                };

                // The template name falls back from the release's template to the application's
                // default template name and then to "Default"; for example a release with no
                // template and a configured default of "Nightly" loads "Nightly".
                string templateName = AH.CoalesceString(release?.ReleaseTemplate_Name, ApplicationConfiguration.TryCreate(app)?.DefaultReleaseTemplateName, "Default");
                var template = ReleaseTemplate.LoadFromRaft(this.ApplicationId, templateName).ReleaseTemplate;

                // A null block means the build may auto-advance; otherwise an error (no first
                // stage), a warning (gate approvals) or an info notice explains why it cannot,
                // checked in that order.
                InfoBlock preventDeployToFirstStage = null;
                if (firstStage == null)
                {
                    preventDeployToFirstStage = InfoBlock.Error("The pipeline has no first stage to advance to.");
                }
                else if (firstStage.Gate.HasApprovals)
                {
                    preventDeployToFirstStage = InfoBlock.Warning("Approvals are required before advancing to the first pipeline stage; you can deploy or force the build after creating it.");
                }
                else if (template?.DeploymentVariables?.Any(v => v.PipelineStageNames.Count == 0 || v.PipelineStageNames.Contains(firstStage?.Name, StringComparer.OrdinalIgnoreCase)) == true)
                {
                    preventDeployToFirstStage = InfoBlock.Info("Deployment variable input is required before advancing to the first pipeline stage; you can deploy after creating the build.");
                }
                // The box starts checked only when nothing blocks auto-advance; when blocked it is
                // hidden and the reason is shown in its place.
                var chkDeployToFirstStage = new SimpleCheckBox
                {
                    Text = $"Automatically advance to {firstStage?.Name} stage",
                    Checked = preventDeployToFirstStage == null
                };

                // Build variables come from the template, or an empty list; the release id, when
                // there is one, is passed to the value enumeration context.
                var ctlVariables = new VariablesPrompt(
                    template?.BuildVariables ?? new List<TemplateVariable>(),
                    new ValueEnumerationContext(this.ApplicationId, release?.Release_Id)
                );

                var ctlDeployables = new ReleaseDeployablesList
                {
                    ApplicationId = this.ApplicationId,
                    ReleaseNumber = this.ReleaseNumber,
                    ReleaseNumberControl = txtReleaseNumber,
                    ReturnUrl = BuildUrl(this.ApplicationId, this.ReleaseNumber),
                    ShowManageLink = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageDeployables, applicationId: this.ApplicationId)
                };

                // The handler runs on postback and reads the submitted values from the controls
                // built above.
                var btnCreate = new PostBackButtonLink("Create Build", () =>
                {
                    using (var buildDb = new DB.Context())
                    {
                        try
                        {
                            // The release number is ignored when the application does not use
                            // releases, and an empty selection becomes null.
                            var repoVersionNumber = appConfiguration.ReleaseUsage == ReleaseUsageSettings.NotUsed ? null : AH.NullIf(txtReleaseNumber.SelectedValue, string.Empty);
                            var buildNumber = AH.NullIf(txtBuildNumber.Value?.Trim(), string.Empty);
                            // A chosen pipeline takes precedence; otherwise the release's pipeline
                            // is used.
                            var pipelineData = selectedPipeline.Exists ? selectedPipeline : releasePipeline;
                            var pipelineId = pipelineData.ToAppRelativeId(this.ApplicationId);
                            var variables = ctlVariables.Variables;

                            // The transaction covers creating, promoting and deploying, so a
                            // failure in any step discards the new build as well.
                            buildDb.BeginTransaction();

                            var build = BuildModel.CreateBuild(
                                this.ApplicationId,
                                repoVersionNumber,
                                buildNumber,
                                pipelineId,
                                variables,
                                buildDb
                            );

                            // Both conditions are needed: the block check stops promotion even if
                            // the hidden checkbox still reads as checked.
                            if (preventDeployToFirstStage == null && chkDeployToFirstStage.Checked)
                            {
                                // Stages[0] is the same first stage that the auto-advance checks
                                // inspected above.
                                var promotionId = build.PromoteBuild(pipelineData.Pipeline.Stages[0].Name);
                                var executionId = build.DeployBuild(promotionId);
                                this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                            }
                            else
                            {
                                // Without auto-advance the modal closes onto the new build's
                                // overview instead of an execution page.
                                this.CloseModalWindow(BuildOverviewPage.BuildUrl(new ApplicationId(this.ApplicationId), build.BuildId));
                            }

                            buildDb.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // After rolling back, the message is shown inline and the full
                            // exception text is sent to the log.
                            buildDb.RollbackTransaction();

                            ctlError.Controls.Add(
                                new P("Could not create build: " + ex.Message),
                                new P("See the error log for details.")
                            );
                            ctlError.Visible = true;
                            Logger.Log(MessageLevel.Error, "Could not create build: " + ex.Message, "HTTP", ex.ToString(), ex);
                        }
                    }
                });

                // The release field is hidden when releases are not used, and exactly one pipeline
                // field shows: the picker without a release, or a disabled link to the release's
                // pipeline with one.
                this.MainContent.Add(
                    ctlError,
                    new SlimFormField("Release:", txtReleaseNumber)
                    {
                        Visible = appConfiguration.ReleaseUsage != ReleaseUsageSettings.NotUsed
                    },
                    new SlimFormField("Build number:", txtBuildNumber)
                    {
                        HelpText = "By default, BuildMaster will automatically increment the build number based on the application's build number scheme."
                    },
                    new SlimFormField("Pipeline:", ddlPipeline)
                    {
                        Visible = release == null
                    },
                    new SlimFormField("Pipeline:", new PipelineHyperlink(releasePipeline, null) { Enabled = false })
                    {
                        Visible = release != null
                    },
                    new SlimFormField("Options:", new Div(chkDeployToFirstStage) { Visible = preventDeployToFirstStage == null }, (object)preventDeployToFirstStage ?? string.Empty),
                    new SlimFormField("Deployables:", ctlDeployables)
                    {
                        Visible = (BuildMasterConfig.Legacy.Deployables && app.ShowDeployables_Indicator) && (release != null)
                    },
                    ctlVariables,
                    new ActionButtonContainer(btnCreate, new CloseModalButtonLink())
                );
            }
        }
    }
}
