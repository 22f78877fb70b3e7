/*
 * Builds the modal form for creating an application, with a group picker and a selector of active
 * environments that sets the stages of the initial pipeline. On Create, the handler first checks
 * the name against existing applications. In one transaction it then creates the application, sets
 * its group and adds a "Build" and a "Deploy" plan every time, then commits. After the commit, a
 * pipeline named after the application is built from the selected environments, but only when at
 * least one is selected. Plan scripts come from BuildAutoGeneratedPlan, which writes a header
 * block and four empty titled blocks as UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    /// <summary>
    /// Opens as a modal, and only users holding the applications-configure secured task can reach
    /// it.
    /// </summary>
    [ModalPage]
    [PageTitle("Create Application")]
    [CanonicalUrl("/administration/applications/create")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationsConfigure)]
    internal sealed class CreateNewApplication61Page : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds the link to this page from its registered URL, with no arguments.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateNewApplication61Page>();

        protected override async Task CreateChildControlsAsync()
        {
            // Required field; the handler trims the text before checking and storing it.
            var txtName = new ValidatingTextBox { Required = true };
            ApplicationGroupPicker txtGroup;
            MultipleEnvironmentSelector txtEnvironments;

            bool hasGroups;
            // This context serves only the initial load of groups and environments; the Create
            // handler opens a separate context.
            using (var db = new Context())
            {
                var groups = await db.ApplicationGroups_GetApplicationGroupsAsync();
                txtGroup = new ApplicationGroupPicker(groups);

                var environments = await db.Environments_GetEnvironmentsAsync();
                // Only environments whose Active_Indicator is true are offered for pipeline
                // stages.
                txtEnvironments = new MultipleEnvironmentSelector(environments.Where(e => (bool)e.Active_Indicator));
                // Shown when nothing is selected; an empty selection skips pipeline creation in
                // the handler.
                txtEnvironments.DefaultText = "Do not auto-generate pipeline stages";

                // With zero groups, the group-membership field is rendered hidden.
                hasGroups = groups.Count > 0;
            }

            // Starts hidden; both failure paths in the handler make it visible and add a paragraph
            // to it.
            var ctlError = new InfoBox { BoxType = InfoBoxType.Failure, Visible = false };

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Name:", txtName),
                new SlimFormField("Group membership:", txtGroup) { Visible = hasGroups },
                new SlimFormField("Initial pipeline:", txtEnvironments)
                {
                    HelpText = new LiteralHtml(@"
By default, BuildMaster will generate a pipeline with stages based on environments configured in the system.
<br /><br />
For more information on these concepts, visit the 
<a target=""_blank"" href=""https://docs.example/support/documentation/buildmaster/core-concepts/pipelines?utm_source=buildmaster&utm_medium=initialpipeline&utm_campaign=bminternal5"">Pipelines</a> and 
<a target=""_blank"" href=""https://docs.example/support/documentation/buildmaster/core-concepts/environments?utm_source=buildmaster&utm_medium=initialpipeline&utm_campaign=bminternal5"">Environments</a> documentation on the Example Software website.
")
                },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(CloneApplicationPage.BuildUrl(), "Clone From Existing") { Class = "button solid grey" }
                    ),
                    new PostBackButtonLink
                    {
                        InnerText = "Create",
                        ClickAsync = async () =>
                        {
                            // Trimming makes " App " collide with an existing "App" in the check
                            // below.
                            var appName = txtName.Text.Trim();
                            using (var db = new Context())
                            {
                                // The transaction covers the name check, the application, its
                                // group and both plans; the pipeline is created only after the
                                // commit.
                                db.BeginTransaction();

                                // The match ignores case, so "Shop" blocks a new "shop"; the
                                // message below also covers a match that is inactive.
                                var existingApp = db.Applications_GetApplications(null, true).FirstOrDefault(a => string.Equals(a.Application_Name, appName, StringComparison.OrdinalIgnoreCase));
                                if (existingApp != null)
                                {
                                    ctlError.Visible = true;
                                    ctlError.Controls.Add(new P("Application names must be unique, and there is already an " + ((bool)existingApp.Active_Indicator ? "" : "inactive") + " application with the specified name."));
                                    // Returns before any insert, so nothing is written for a
                                    // duplicate name.
                                    return;
                                }

                                try
                                {
                                    // Creates the application with the major.minor.revision
                                    // release scheme and sequential build numbers; the returned id
                                    // keys every later write.
                                    var applicationId = (await db.Applications_CreateApplicationAsync
                                    (
                                        appName,
                                        ReleaseNumberSchemes.MajorMinorRevision,
                                        null,
                                        BuildNumberSchemes.Sequential,
                                        true
                                    )).Value;

                                    // Sets the group chosen in the picker, since the create call
                                    // above takes no group.
                                    await db.Applications_EditApplicationAsync
                                    (
                                        applicationId,
                                        appName,
                                        null,
                                        txtGroup.GetOrCreateApplicationGroup(null)
                                    );

                                    // Both plans are always created here, as Deployment-type plans
                                    // named "Build" and "Deploy"; the pipeline stages below refer
                                    // to them by these names.
                                    await db.Plans_CreatePlanAsync(
                                        "Build",
                                        applicationId,
                                        null,
                                        PlanTypes.Deployment,
                                        BuildAutoGeneratedPlan(true)
                                    );

                                    await db.Plans_CreatePlanAsync(
                                        "Deploy",
                                        applicationId,
                                        null,
                                        PlanTypes.Deployment,
                                        BuildAutoGeneratedPlan(false)
                                    );

                                    // Commits the application, group and plans; the pipeline code
                                    // below runs after this point and its create call is not given
                                    // db.
                                    db.CommitTransaction();

                                    // The pipeline takes the application's name, so an application
                                    // "Storefront" gets a pipeline "Storefront".
                                    var pipeline = new Pipeline
                                    {
                                        Name = appName,
                                        EnforceStageSequence = true,
                                        PostDeploymentOptions = new PipelinePostDeploymentOptions
                                        {
                                            CreateRelease = true,
                                            DeployRelease = true
                                        }
                                    };
                                    // With no environments selected, no pipeline is created and
                                    // the modal still closes to the new application.
                                    if (txtEnvironments.SelectedTags.Count > 0)
                                    {
                                        // A leading Build stage is added only when no selected
                                        // environment is named "Build" in any case. For example,
                                        // selecting Integration and Production gives Build
                                        // (environment Integration, plan Build), then Integration
                                        // and Production, each running Deploy. Selecting only
                                        // Testing gives a Build stage with an empty environment
                                        // name.
                                        if (!txtEnvironments.SelectedTags.Any(x => string.Equals("Build", x, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            var buildStage = new PipelineStage { Name = "Build" };
                                            buildStage.Targets.Add(new PipelineStageTarget
                                            {
                                                EnvironmentName = txtEnvironments.SelectedTags.Any(x => string.Equals("Integration", x, StringComparison.OrdinalIgnoreCase)) ? "Integration" : "",
                                                PlanName = "Build"
                                            });

                                            pipeline.Stages.Add(buildStage);
                                        }

                                        // Adds one stage per selected environment, in the order
                                        // SelectedTags yields them; an environment named "build"
                                        // in any case runs the Build plan, and every other one
                                        // runs Deploy.
                                        foreach (var t in txtEnvironments.SelectedTags)
                                        {
                                            var stage = new PipelineStage { Name = t };
                                            stage.Targets.Add(new PipelineStageTarget
                                            {
                                                EnvironmentName = t,
                                                PlanName = string.Equals("Build", t, StringComparison.OrdinalIgnoreCase) ? "Build" : "Deploy"
                                            });
                                            pipeline.Stages.Add(stage);
                                        }
                                        API.Pipelines.CreatePipeline(pipeline, applicationId, true);
                                    }

                                    // Sends the browser to the new application's overview and
                                    // closes the modal.
                                    this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(applicationId));
                                }
                                catch (Exception ex)
                                {
                                    // Shows the exception text and keeps the modal open; if the
                                    // failure came after the commit, the application and plans are
                                    // already stored.
                                    ctlError.Visible = true;
                                    ctlError.Controls.Add(new P(ex.Message));
                                }
                            }
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Serializes a plan into bytes: a header block that logs a note and sleeps 3 seconds, then
        /// four empty titled blocks chosen by buildPlan.
        /// </summary>
        private static byte[] BuildAutoGeneratedPlan(bool buildPlan)
        {
            using (var buffer = new MemoryStream(1024))
            using (var writer = new StreamWriter(buffer, PrivobexLib.UTF8Encoding))
            {
                var scriptWriter = new ScriptWriter(writer);

                // The header's log line embeds the local time at which the plan was generated.
                new AnonymousBlockStatement(
                    new ScopedStatementBlock
                    (
                        new LogStatement(LogLevel.Information, $"This plan was auto-generated on {DateTime.Now}; you may visit the Plans page to modify it."),
                        new ActionStatement("Sleep", new Dictionary<string, string> { ["Seconds"] = "3" })
                    )
                )
                {
                    // buildPlan picks "build" or "deployment" for both blanks; false gives "sample
                    // deployment plan ... existing deployment process".
                    Description = $"This is a sample {(buildPlan ? "build" : "deployment")} plan; you can add operations directly to this example plan or delete the whole plan to start from scratch to match your existing {(buildPlan ? "build" : "deployment")} process."
                }
                .Write(scriptWriter);

                if (buildPlan)
                {
                    WriteSkeletonBuildPlan(scriptWriter);
                }
                else
                {
                    WriteSkeletonDeploymentPlan(scriptWriter);
                }

                // Flushes StreamWriter's buffer into the MemoryStream so ToArray returns the whole
                // script.
                writer.Flush();
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Writes the build blocks in this order: get source, compile, run tests, capture artifact.
        /// </summary>
        private static void WriteSkeletonBuildPlan(ScriptWriter writer)
        {
            AddBlock(writer, "Get Source", "Fetch code changes from your source control system in order to build and run tests against them.");
            AddBlock(writer, "Compile Project", "Run a familiar build tool such as MSBuild, Maven, make, etc., pull packages & libraries, lint your code, and/or set version numbers.");
            AddBlock(writer, "Run Tests", "Execute unit tests, static analysis tools, or capture reports.");
            AddBlock(writer, "Capture Artifact", "Create a build artifact from the build output once all tests pass.");
        }

        /// <summary>
        /// Writes the deployment blocks in this order: stop services, deploy artifact, deploy
        /// configuration, start services.
        /// </summary>
        private static void WriteSkeletonDeploymentPlan(ScriptWriter writer)
        {
            AddBlock(writer, "Stop Services", "Ensure that existing services, websites, containers, or clusters are stopped before deployment.");
            AddBlock(writer, "Deploy Artifact", "Deploy the captured artifact from the build plan to a target directory, server, container, cloud service, etc.");
            AddBlock(writer, "Deploy Configuration Files", "Deploy application configuration files that pertain to the target server, stage, or environment.");
            AddBlock(writer, "Start Services", "Start the services that were stopped at the beginning of this deployment plan.");
        }

        /// <summary>
        /// Writes one block with an empty body, whose description is the title and the explanation
        /// joined by a newline.
        /// </summary>
        private static void AddBlock(ScriptWriter writer, string title, string description)
        {
            new AnonymousBlockStatement(
                new ScopedStatementBlock()
            )
            {
                Description = title + Environment.NewLine + description
            }.Write(writer);
        }
    }
}
