/*
 * Shows a modal form for creating a build of one application, with fields for the release, an
 * optional build number, the pipeline, build variables and whether to advance the new build to the
 * pipeline's first stage. CreateChildControlsAsync works out the release and pipeline from the
 * query-string arguments. It falls back to the first active release, then to the pipeline of a
 * recent build, then to the first accessible pipeline, and it stops early with a warning when a
 * required release or any pipeline is missing. Changing the release or pipeline picker redirects
 * to this page's own URL with new arguments instead of updating the form in place. The Create
 * Build button runs a local function that creates the build inside one database transaction, can
 * promote and deploy it, and then closes the modal to the resulting page, or shows and logs the
 * error.
 */
#nullable disable
using System;
using System.Linq;
using System.Collections.Generic;
using System.Resources;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    [CanonicalUrl("/builds/create")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Builds_ManualCreateBuild)]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    internal sealed class CreateBuildPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Required query-string argument; `new` hides the base page's ApplicationId so the bound
        /// value comes from the URL.
        /// </summary>
        [QueryStringArgument]
        public new int ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string PipelineName { get; set; }

        /// <summary>
        /// Exposes the query-string application id through the interface as a nullable value.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.ApplicationId;

        /// <summary>
        /// Loads every environment lazily; used only to map a stage target's environment name to
        /// its id for the permission check.
        /// </summary>
        private Lazy<IEnumerable<Data.Tables.Environments_Extended>> environments => new(() => DB.Environments_GetEnvironments());

        public static string BuildUrl(int applicationId, string releaseNumber = null) => BuildUrl(applicationId, releaseNumber, null);
        /// <summary>
        /// Used by the pipeline picker's postback; the public overload passes no pipeline name.
        /// </summary>
        private static string BuildUrl(int applicationId, string releaseNumber, string pipelineName)
        {
            return HttpArgumentProvider.BuildUrl<CreateBuildPage>(Arg("ApplicationId", applicationId), Arg("ReleaseNumber", releaseNumber), Arg("PipelineName", pipelineName));
        }

        protected override async Task CreateChildControlsAsync()
        {
            // When TryCreate yields null, a default configuration is used, so the ReleaseUsage
            // checks below still have a value.
            var application = ApplicationCache.GetApplication(this.ApplicationId);
            var appConfiguration = ApplicationConfiguration.TryCreate(application) ?? new ApplicationConfiguration();
            this.Title = $"Create {application.Application_Name} Build";

            Data.Tables.Releases_Extended release = null;
            PipelineLoadResults releasePipeline = default;
            PipelineStage firstStage = null;

            using var context = new DB.Context();
            // The active releases are loaded once and reused for the default release, the release
            // lookup and the release picker.
            var activeReleases = await context.Releases_GetReleasesAsync(this.ApplicationId, ReleaseStatus.Active);
            // With releases required and none active, the form is replaced by a warning with a
            // link to create a release, passing along the current request URL.
            if (appConfiguration.ReleaseUsage == ReleaseUsageSettings.Required && !activeReleases.Any())
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBoxType.Warning,
                        new B("There are no active releases."),
                        new P("You need to ", new A(CreateOrEditReleasePage.BuildUrl(this.ApplicationId, null, this.Context.Request.RawUrl), "create a release"), " before you can create a build.")
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return;
            }

            // With no release given, the first active release in the returned order is used; if
            // there are none, ReleaseNumber stays null and no release applies.
            if (string.IsNullOrEmpty(this.ReleaseNumber))
                this.ReleaseNumber = activeReleases.FirstOrDefault()?.Release_Number;

            if (!string.IsNullOrEmpty(this.ReleaseNumber))
            {
                // The match ignores case, so a query value "v1.0" selects a release numbered
                // "V1.0"; only active releases are searched.
                release = activeReleases.FirstOrDefault(r => string.Equals(this.ReleaseNumber, r.Release_Number, StringComparison.OrdinalIgnoreCase));
                // The redirect drops both the release number and the pipeline name, so the
                // reloaded page picks its defaults again.
                if (release == null || release.ReleaseStatus_Name != ReleaseStatus.Active)
                {
                    // if this is an inactive/complete/planned release, redirect back to this page, to get normal behavior
                    this.Context.Response.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId));
                    return;
                }

                // The release's pipeline fixes the stages; firstStage stays null if that pipeline
                // is missing or has no stages.
                releasePipeline = PipelineCache.GetPipeline(this.ApplicationId, release.Pipeline_Name);
                firstStage = releasePipeline.Pipeline?.Stages.FirstOrDefault();
            }

            var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

            var txtBuildNumber = new SimpleInput
            {
                DefaultText = "auto",
                MaxLength = 50
            };
            PipelineLoadResults selectedPipeline = default;
            // This branch runs when there is no release or when the release's pipeline could not
            // be loaded.
            if (!releasePipeline.Exists)
            {
                var pipelines = PipelineCache.GetPipelinesAccessibleToApplication(this.ApplicationId);
                if (!pipelines.Any())
                {
                    this.MainContent.Add(
                        new InfoBox(
                            InfoBoxType.Warning,
                            new B("There are no active pipelines."),
                            new P("You need to ", new A(ListPipelinesPage.BuildUrl((ApplicationId)this.ApplicationId, false), "create a pipeline") { Target = "_blank" }, " before you can create a build.")
                        ),
                        new ActionButtonContainer(new CloseModalButtonLink())
                    );
                    return;
                }
                // PipelineName is parsed as a pipeline id scoped to this application; when it is
                // absent, unparseable or not accessible, the fallbacks below apply.
                selectedPipeline = pipelines.FirstOrDefault(p => p.PipelineId == RaftItemId.TryParse(RaftItemType.Pipeline, this.ApplicationId, this.PipelineName));

                if (!selectedPipeline.Exists)
                {
                    // find previous build and use that
                    var latest = (await context.Builds_GetBuildsAsync(this.ApplicationId, this.ReleaseNumber, null, 1)).FirstOrDefault();
                    if (latest != null)
                    {
                        var latestBuildPipeline = PipelineCache.GetPipeline(this.ApplicationId, latest.Pipeline_Name);
                        // The recent build's pipeline is used only if it is still among the
                        // accessible pipelines.
                        selectedPipeline = pipelines.FirstOrDefault(p => p.PipelineId == latestBuildPipeline.PipelineId);
                    }
                    if (!selectedPipeline.Exists)
                        selectedPipeline = pipelines.FirstOrDefault();
                }

                firstStage = selectedPipeline.Pipeline?.Stages.FirstOrDefault();
            }

            var ddlPipeline = new PipelinePicker(this.ApplicationId, selectedPipeline.PipelineId);
            ddlPipeline.AutoPostBack = true;
            // A new pipeline selection reloads the page with that pipeline name and no release
            // number, so the release falls back to its default again.
            ddlPipeline.SelectedValueChangedAsync = () =>
            {
                this.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, null, ddlPipeline.SelectedValue.NullIf(string.Empty)));
                return PrivobexLib.NullTask;
            };

            var txtReleaseNumber = new ReleasePicker(activeReleases)
            {
                ApplicationId = this.ApplicationId,
                OnlyActiveReleases = true,
                ShowCreateOption = true,
                ShowNoReleaseOption = appConfiguration.ReleaseUsage == ReleaseUsageSettings.Optional,
                SelectedReleaseNumber = this.ReleaseNumber
            };
            txtReleaseNumber.AutoPostBack = true;
            // A new release selection reloads without a pipeline name, so the pipeline comes from
            // the release or from the fallbacks.
            txtReleaseNumber.SelectedValueChangedAsync = () =>
            {
                this.RedirectAndCompleteRequest(BuildUrl(this.ApplicationId, releaseNumber: txtReleaseNumber.SelectedValue.NullIf(string.Empty)));
                return PrivobexLib.NullTask;
            };

            // Takes the first non-empty name: the release's template, then the application's
            // default template, then "Default"; e.g. a release without a template under a default
            // of "Std" gives "Std".
            var templateName = AH.CoalesceString(release?.ReleaseTemplate_Name, ApplicationConfiguration.TryCreate(application)?.DefaultReleaseTemplateName, "Default");
            var releaseTemplate = ReleaseTemplate.LoadFromRaft(this.ApplicationId, templateName);
            var template = releaseTemplate.ReleaseTemplate;

            // Case-insensitive name match; an unknown name gives null, and SingleOrDefault throws
            // if two environment names differ only by case.
            int? getEnvironmentId(string name) => this.environments.Value.SingleOrDefault(e => e.Environment_Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Environment_Id;

            InfoBlock preventDeployToFirstStage = null;

            // The first matching reason wins, e.g. a stage that has both approvals and deployment
            // variables shows only the approvals warning; testing for null first keeps the later
            // branches from reading a null stage.
            if (firstStage == null)
                preventDeployToFirstStage = InfoBlock.Error("The pipeline has no first stage to advance to.");
            else if (firstStage.Gate.HasApprovals)
                preventDeployToFirstStage = InfoBlock.Warning("Approvals are required before advancing to the first pipeline stage; you can deploy or force the build after creating it.");
            else if (template?.DeploymentVariables?.Any(v => (v.PipelineStageNames.Count == 0 || v.PipelineStageNames.Contains(firstStage?.Name, StringComparer.OrdinalIgnoreCase))) == true)
                preventDeployToFirstStage = InfoBlock.Info("Deployment variable input is required before advancing to the first pipeline stage; you can deploy after creating the build.");
            else if (firstStage.Targets.Any(t => !WebUserContext.CanPerformTask(BuildMasterSecuredTask.Builds_Deploy, applicationId: this.ApplicationId, environmentId: getEnvironmentId(t.EnvironmentName))))
                preventDeployToFirstStage = InfoBlock.Warning("The \"Builds_Deploy\" task is required for all environments to advanced to the first pipeline stage; you can deploy after creating the build.");

            // Checked by default only when nothing prevents advancing; otherwise it is hidden and
            // the reason is shown in its place.
            var chkDeployToFirstStage = new SimpleCheckBox()
            {
                Text = $"Automatically advance to {firstStage?.Name} stage",
                Checked = preventDeployToFirstStage == null
            };

            // Prompts for the template's build variables, or for none when no template loaded;
            // values are enumerated against the release id when there is a release.
            var ctlVariables = new VariablesPrompt(
                template?.BuildVariables ?? new List<TemplateVariable>(),
                new Privobex.Extensibility.ListVariableSources.ValueEnumerationContext(this.ApplicationId, release?.Release_Id, null)
            );

            var env = new ReleaseDeployablesList
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber,
                ReleaseNumberControl = txtReleaseNumber,
                ReturnUrl = BuildUrl(this.ApplicationId, this.ReleaseNumber),
                ShowManageLink = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Releases_ManageExclusions, applicationId: this.ApplicationId)
            };

            async Task createBuild()
            {
                // Ensure that the Build is created within a transaction. This way, either all of
                // the database operations are successful (including associating the Build with the Pipeline),
                // or nothing gets committed (i.e. the operation is rolled back).
                using var context = new DB.Context();
                context.BeginTransaction();
                try
                {
                    // With releases disabled the picker is ignored; an empty selection also means
                    // no release.
                    var releaseNumber = appConfiguration.ReleaseUsage == ReleaseUsageSettings.Disabled ? null : txtReleaseNumber.SelectedValue.NullIf(string.Empty);
                    // A blank or whitespace-only entry becomes null, leaving the number to be
                    // generated ("auto").
                    var buildNumber = txtBuildNumber.Value?.Trim().NullIf(string.Empty);

                    // A picked pipeline takes precedence; otherwise the release's pipeline is
                    // used, which is the one firstStage came from.
                    var pipeline = selectedPipeline.Exists ? selectedPipeline : releasePipeline;
                    var pipelineId = pipeline.ToAppRelativeId(this.ApplicationId);

                    var variables = ctlVariables.Variables;
                    var newBuild = await BuildModel.CreateBuildAsync(this.ApplicationId, releaseNumber, buildNumber, pipelineId, variables, context);
                    // The checkbox only counts when nothing prevents advancing, matching the case
                    // where it was shown.
                    if (preventDeployToFirstStage == null && chkDeployToFirstStage.Checked)
                    {
                        // Promotes to the first stage by name, then deploys using the returned id,
                        // and sends the user to the running execution.
                        var buildId = await newBuild.PromoteBuildAsync(pipeline.Pipeline.Stages[0].Name);
                        var executionId = await newBuild.DeployBuildAsync(buildId);
                        this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                    }
                    else
                    {
                        // if not promoting to the first stage, just go to the build overview
                        this.CloseModalWindow(BuildOverviewPage.BuildUrl(this.ApplicationId, newBuild.BuildId));
                    }
                    // Commits only after the build, the optional promotion and deployment, and the
                    // choice of target page have all succeeded.
                    context.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Rolls back the whole build, then shows the message in the hidden error box
                    // and logs the full exception.
                    context.RollbackTransaction();
                    ctlError.Controls.Add(
                        new P("Could not create build: " + ex.Message),
                        new P("See the error log for details.")
                    );
                    ctlError.Visible = true;
                    Logger.Log(MessageLevel.Error, "Could not create build: " + ex.Message, "HTTP", ex.ToString(), ex);
                }
            }

            // Release is hidden when releases are disabled; the pipeline picker shows only without
            // a release and a read-only pipeline link only with one; the options show either the
            // checkbox or the reason it is blocked.
            this.MainContent.Add(
                ctlError,
                new SlimFormField("Release:", txtReleaseNumber) { Visible = appConfiguration.ReleaseUsage != ReleaseUsageSettings.Disabled },
                new SlimFormField("Build number:", txtBuildNumber) { HelpText = "By default, BuildMaster will automatically increment the build number based on the application's build number scheme."},
                new SlimFormField("Pipeline:", ddlPipeline) { Visible = release == null },
                new SlimFormField("Pipeline:", new PipelineHyperlink(releasePipeline) { Enabled = false }) { Visible = release != null },
                new SlimFormField(
                    "Options:",
                    new Div(chkDeployToFirstStage) { Visible = preventDeployToFirstStage == null },
                    (object)preventDeployToFirstStage ?? string.Empty
                ),
                new SlimFormField(
                    "Deployables:",
                    env
                )
                {
                    Visible = (bool)((Privobex.Data.YNIndicator)BuildMasterConfig.Legacy.Deployables && application.ShowDeployables_Indicator && (Privobex.Data.YNIndicator)(release != null))
                },
                ctlVariables,
                new ActionButtonContainer(
                    new PostBackButtonLink() { InnerText = "Create Build", ClickAsync = createBuild },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
