/*
 * Shows a modal form that creates an application from a name, an optional group and an optional
 * set of environments. On load it reads the groups and active environments to fill the pickers.
 * The Create click checks the trimmed name against existing applications and then, in one
 * transaction, creates the application, sets its group and adds a Build and a Deploy plan whose
 * script bytes come from BuildAutoGeneratedPlan. After the commit it builds a pipeline and saves
 * it only when at least one environment was picked, then closes the modal onto the new
 * application's overview. The plan helpers share one ScriptWriter, which writes a sample block
 * followed by four titled empty blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Providers.WorkItem;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.ExecutionEngine;
using Privobex.IO;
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
    /// Creates an application with sample Build and Deploy plans and, optionally, a pipeline with
    /// one stage per chosen environment.
    /// </summary>
    [CanonicalUrl("/administration/applications/create")]
    [PageTitle("Create Application")]
    [ModalPage]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.Application_Create)]
    internal sealed class CreateApplicationPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Produces the page's URL with no arguments, so callers can open this modal from
        /// elsewhere.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateApplicationPage>();

        /// <summary>
        /// Builds the form and wires the Create handler. The lookups here use one database context,
        /// and each click opens its own context, so no connection is held between the page load and
        /// the click.
        /// </summary>
        protected async override Task CreateChildControlsAsync()
        {
            // Required makes the text box reject an empty name before the click handler uses
            // txtName.Text.
            var txtName = new ValidatingTextBox
            {
                Required = true
            };
            ApplicationGroupPicker txtGroup;
            MultipleEnvironmentSelector txtEnvironments;
            // Assigned inside the using block so the group count is captured before the context is
            // disposed.
            bool groupsExist;

            using (var db = new DB.Context())
            {
                var groups = await db.ApplicationGroups_GetApplicationGroupsAsync();
                txtGroup = new ApplicationGroupPicker(groups);
                // Only active environments are offered. If none are picked, no pipeline is
                // generated.
                txtEnvironments = new MultipleEnvironmentSelector(
                    (await db.Environments_GetEnvironmentsAsync(null)).Where(e => e.Active_Indicator).ToList()
                )
                {
                    // Shown when no environment is ticked, which matches the branch that skips
                    // pipeline creation.
                    DefaultText = "Do not auto-generate pipeline stages"
                };
                // The group field is hidden when no groups exist.
                groupsExist = groups.Count > 0;
            }

            // Hidden until a click reports a duplicate name or an exception. Both paths append a
            // paragraph and make the box visible.
            var ctlError = new InfoBox
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            // Fields appear in this order: the error box, the name, the group (shown only when
            // groups exist), the environments, then the buttons.
            this.MainContent.Add(
                ctlError,
                new SlimFormField("Name:", txtName),
                new SlimFormField("Group membership:", txtGroup)
                {
                    Visible = groupsExist
                },
                new SlimFormField("Initial pipeline:", txtEnvironments)
                {
                    HelpText = new LiteralHtml(@"
By default, BuildMaster will generate a pipeline with stages based on environments configured in the system.
<br /><br />
For more information on these concepts, visit the 
<a target=""_blank"" href=""https://docs.vendorco.example/support/documentation/buildmaster/core-concepts/pipelines?utm_source=buildmaster&utm_medium=initialpipeline&utm_campaign=bminternal5"">Pipelines</a> and 
<a target=""_blank"" href=""https://docs.vendorco.example/support/documentation/buildmaster/core-concepts/environments?utm_source=buildmaster&utm_medium=initialpipeline&utm_campaign=bminternal5"">Environments</a> documentation on the Vendorco website.
")
                },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(CloneApplicationPage.BuildUrl(), "Clone From Existing")
                        {
                            Class = "button solid grey"
                        }
                    ),
                    new PostBackButtonLink
                    {
                        InnerText = "Create",
                        ClickAsync = async () =>
                        {
                            // Names are trimmed before the uniqueness check, so "App " and "app"
                            // clash with an existing "App".
                            var appName = txtName.Text.Trim();

                            // A fresh context per click keeps the transaction limited to this one
                            // create attempt.
                            using (var db = new DB.Context())
                            {
                                db.BeginTransaction();

                                // The comparison ignores case and includes inactive applications,
                                // so an inactive name also blocks creation.
                                var apps = db.Applications_GetApplications(null, true).FirstOrDefault(a => string.Equals(a.Application_Name, appName, StringComparison.OrdinalIgnoreCase)); 
                                // apps holds the first matching application, or null when the name
                                // is free.
                                if (apps != null)
                                {
                                    ctlError.Visible = true;
                                    // The word "inactive" is inserted only when the clashing
                                    // application is inactive, so the message tells the user why
                                    // an unlisted name is rejected.
                                    ctlError.Controls.Add(new P("Application names must be unique, and there is already an " + (apps.Active_Indicator ? string.Empty : "inactive") + " application with the specified name."));
                                    // Returning here leaves the transaction uncommitted, so
                                    // nothing is written.
                                    return;
                                }
            
                                try
                                {
                                    // The application, group membership and both plans are
                                    // committed together; a failure before the commit leaves none
                                    // of them.
                                    var applicationId = (await db.Applications_CreateApplicationAsync(appName, ReleaseNumberSchemes.MajorMinorRevision, null, BuildNumberSchemes.Sequential, true, null, null, null, null, null, null, null, null, null)).Value;
                                    // Group membership is set by a separate edit after the create
                                    // call, passing the name again together with the group taken
                                    // from the picker.
                                    await db.Applications_EditApplicationAsync(applicationId, appName, null, txtGroup.GetOrCreateApplicationGroup(null), null, null, null, null, null);
                                    // Both plans have the deployment plan type. The names "Build"
                                    // and "Deploy" must match the PlanName strings given to the
                                    // pipeline targets below, or the stages would point at plans
                                    // that do not exist.
                                    await db.Plans_CreatePlanAsync("Build", applicationId, null, PlanTypes.Deployment, BuildAutoGeneratedPlan(true), null, null, null, null);
                                    // The same helper is called with false, so this plan gets the
                                    // deployment skeleton blocks instead of the build ones.
                                    await db.Plans_CreatePlanAsync("Deploy", applicationId, null, PlanTypes.Deployment, BuildAutoGeneratedPlan(false), null, null, null, null);

                                    // The pipeline is created after the commit. If pipeline
                                    // creation fails, the application and plans already exist and
                                    // the error still shows.
                                    db.CommitTransaction();

                                    // The pipeline takes the application's name. Its stages must
                                    // run in order, and after a deployment it creates and deploys
                                    // a release.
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

                                    // With no environments selected, nothing further is saved and
                                    // the handler goes straight to closing the modal.
                                    if (txtEnvironments.SelectedTags.Count > 0)
                                    {
                                        // A Build stage is added first unless the user picked an
                                        // environment named Build. Its target uses Integration
                                        // when that was picked, and an empty environment name
                                        // otherwise.
                                        if (!txtEnvironments.SelectedTags.Any(x => string.Equals("Build", x, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            // Example: picking Integration, Testing and Production
                                            // gives stages Build (Integration, Build plan),
                                            // Integration, Testing and Production (each running
                                            // Deploy). Picking Build and Production gives only
                                            // Build (Build plan) and Production (Deploy).
                                            var buildStage = new PipelineStage
                                            {
                                                Name = "Build"
                                            };

                                            // Each stage has exactly one target, which pairs an
                                            // environment name with a plan name.
                                            buildStage.Targets.Add(new PipelineStageTarget()
                                            {
                                                EnvironmentName = txtEnvironments.SelectedTags.Any(x => string.Equals("Integration", x, StringComparison.OrdinalIgnoreCase)) ? "Integration" : "",
                                                PlanName = "Build"
                                            });

                                            // Added before the loop, so this stage is always first
                                            // in the pipeline.
                                            pipeline.Stages.Add(buildStage);
                                        }

                                        // One stage per selected environment, in selection order.
                                        // A stage named Build runs the Build plan; every other
                                        // stage runs Deploy.
                                        foreach(var env in txtEnvironments.SelectedTags)
                                        {
                                            // The stage takes the environment name exactly as
                                            // selected, so stage and environment names match.
                                            var stage = new PipelineStage
                                            {
                                                Name = env
                                            };

                                            // The Build check ignores case, so an environment
                                            // named "build" also runs the Build plan.
                                            stage.Targets.Add(new PipelineStageTarget
                                            {
                                                EnvironmentName = env,
                                                PlanName = string.Equals("Build", env, StringComparison.OrdinalIgnoreCase) ? "Build" : "Deploy"
                                            });

                                            // Stages are appended, so the order of the pipeline
                                            // follows the order of SelectedTags.
                                            pipeline.Stages.Add(stage);
                                        }

                                        // Saves the pipeline against the new application's id. The
                                        // application already exists at this point, so an
                                        // exception here leaves it in place without a pipeline.
                                        BuildMaster.API.Pipelines.CreatePipeline(pipeline, applicationId, true);
                                    }

                                    // Closes the modal and sends the opener to the overview of the
                                    // new application. This runs only when every step above
                                    // succeeded.
                                    this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(applicationId, false));
                                }
                                catch (Exception ex)
                                {
                                    // Catches failures from the create calls, the commit and the
                                    // pipeline save alike, and shows only the exception message to
                                    // the user.
                                    ctlError.Visible = true;
                                    ctlError.Controls.Add(new P(ex.Message));
                                    // The modal stays open so the user can read the error or try
                                    // again.
                                    return;
                                }
                            }
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Writes OtterScript plan text into a UTF-8 byte array: a logging and sleep sample block,
        /// then empty placeholder blocks.
        /// </summary>
        private static byte[] BuildAutoGeneratedPlan(bool buildPlan)
        {
            // 1024 bytes is only the starting capacity; the stream grows as the script text is
            // written.
            using (var memStream = new MemoryStream(1024))
            using (var writer = new StreamWriter(memStream, PrivobexLib.UTF8Encoding))
            {
                // A single ScriptWriter is shared by the sample block and the skeleton blocks, so
                // they end up in one script in write order.
                var scriptWriter = new ScriptWriter(writer);

                // The sample block logs the local creation time and then runs a Sleep operation
                // with Seconds set to 3, so a fresh plan has something visible to execute.
                new AnonymousBlockStatement(
                    new ScopedStatementBlock(
                        new LogStatement(LogLevel.Information, $"This plan was auto-generated on {DateTime.Now}; you may visit the Plans page to modify it."),
                        new ActionStatement("Sleep", new Dictionary<string, string> { { "Seconds", "3" } })
                    )
                )
                {
                    // The word build or deployment appears twice in the description, both times
                    // chosen by the same buildPlan flag.
                    Description = $"This is a sample {(buildPlan ? "build" : "deployment")} plan; you can add operations directly to this example plan or delete the whole plan to start from scratch to match your existing { (buildPlan ? "build" : "deployment")} process."
                }
                .Write(scriptWriter);

                // The skeleton is written after the sample block, so the sample always comes first
                // in the plan.
                if (buildPlan)
                {
                    WriteSkeletonBuildPlan(scriptWriter);
                }
                else
                {
                    WriteSkeletonDeploymentPlan(scriptWriter);
                }

                // Flush must come before ToArray, or buffered text is lost from the returned
                // bytes.
                writer.Flush();
                // Returns only the bytes that were written, not the whole buffer capacity.
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Writes four build stages as empty titled blocks, in the order source, compile, test,
        /// artifact.
        /// </summary>
        private static void WriteSkeletonBuildPlan(ScriptWriter writer)
        {
            AddBlock(writer, "Get Source", "Fetch code changes from your source control system in order to build and run tests against them.");
            AddBlock(writer, "Compile Project", "Run a familiar build tool such as MSBuild, Maven, make, etc., pull packages & libraries, lint your code, and/or set version numbers.");
            AddBlock(writer, "Run Tests", "Execute unit tests, static analysis tools, or capture reports.");
            AddBlock(writer, "Capture Artifact", "Create a build artifact from the build output once all tests pass.");
        }

        /// <summary>
        /// Writes four deployment stages as empty titled blocks; stopping and starting services
        /// wrap the artifact and configuration steps.
        /// </summary>
        private static void WriteSkeletonDeploymentPlan(ScriptWriter writer)
        {
            AddBlock(writer, "Stop Services", "Ensure that existing services, websites, containers, or clusters are stopped before deployment.");
            AddBlock(writer, "Deploy Artifact", "Deploy the captured artifact from the build plan to a target directory, server, container, cloud service, etc.");
            AddBlock(writer, "Deploy Configuration Files", "Deploy application configuration files that pertain to the target server, stage, or environment.");
            AddBlock(writer, "Start Services", "Start the services that were stopped at the beginning of this deployment plan.");
        }

        /// <summary>
        /// Writes an empty block whose description holds the title on its first line and the
        /// explanation on the next.
        /// </summary>
        private static void AddBlock(ScriptWriter writer, string title, string description)
        {
            // The empty ScopedStatementBlock gives the block no statements, so it acts only as a
            // labelled placeholder.
            new AnonymousBlockStatement(new ScopedStatementBlock())
            {
                // Environment.NewLine means the line break inside the description follows the
                // server's platform.
                Description = title + Environment.NewLine + description
            }
            .Write(writer);
        }
    }
}
