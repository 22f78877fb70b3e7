/*
 * Builds a modal form that creates an application by name, with options to add two sample plans
 * and a four-stage pipeline. The form is built from the stored application groups. The Create
 * handler runs a duplicate-name check, creates the application, sets its group, adds the optional
 * plans and pipeline, and commits, all on one Context in one transaction. Plan bodies come from
 * BuildAutoGeneratedPlan, which writes a header block and four empty titled blocks through
 * ScriptWriter into UTF-8 bytes. Any exception in those steps is shown in a failure box that
 * starts hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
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
    [PageTitle("Create Blank Application")]
    [CanonicalUrl("/administration/applications/create-blank")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationsConfigure)]
    internal sealed class CreateBlankApplicationPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds the link to this page from its registered URL, with no arguments.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateBlankApplicationPage>();

        protected override async Task CreateChildControlsAsync()
        {
            // Required field; the Create handler trims the text before using it as the application
            // name.
            var txtName = new ValidatingTextBox { Required = true };
            ApplicationGroupPicker txtGroup;

            var chkCreatePipeline = new SimpleCheckBox { Checked = true, Text = "Create initial pipeline" };
            var chkCreatePlans = new SimpleCheckBox { Checked = true, Text = "Create initial deployment plans" };

            bool hasGroups;
            // This context only loads groups for the picker; the Create handler opens its own
            // context on postback.
            using (var db = new Context())
            {
                var groups = await db.ApplicationGroups_GetApplicationGroupsAsync();
                txtGroup = new ApplicationGroupPicker(groups);
                // With zero groups, the group-membership field is rendered hidden.
                hasGroups = groups.Count > 0;
            }

            // Starts hidden; both failure paths in the handler make it visible and append a
            // paragraph to it.
            var ctlError = new InfoBox { BoxType = InfoBoxType.Failure, Visible = false };

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Name:", txtName),
                new SlimFormField("Group membership:", txtGroup) { Visible = hasGroups },
                new SlimFormField(
                    "Options:",
                    new Div(chkCreatePipeline),
                    new Div(chkCreatePlans)
                ),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Create",
                        ClickAsync = async () =>
                        {
                            // Trimmed, so " App " and "App" count as the same name in the
                            // uniqueness check below.
                            var appName = txtName.Text.Trim();
                            using (var db = new Context())
                            {
                                // The name check, every insert and the pipeline all run on this
                                // one transaction; the pipeline joins it because it is created
                                // through WithContext(db).
                                db.BeginTransaction();

                                // The match ignores case, so "webapp" is rejected when "WebApp"
                                // exists; the message below also covers a match that is inactive.
                                var existingApp = db.Applications_GetApplications(null, true).FirstOrDefault(a => string.Equals(a.Application_Name, appName, StringComparison.OrdinalIgnoreCase));
                                if (existingApp != null)
                                {
                                    ctlError.Visible = true;
                                    // The link sets its target to _top, so the existing
                                    // application's overview opens in the top window rather than
                                    // inside the modal frame.
                                    ctlError.Controls.Add(new P("Application names must be unique, and there is already an " + ((bool)existingApp.Active_Indicator ? "" : "inactive") + " application named ", new A(ApplicationOverviewPage.BuildUrl(existingApp.Application_Id), existingApp.Application_Name) { Target = "_top" }, "."));
                                    // Returns before any insert, so nothing is written for a
                                    // duplicate name.
                                    return;
                                }

                                try
                                {
                                    // Creates the application with the major.minor.revision
                                    // release scheme and sequential build numbers; the returned id
                                    // keys every later write.
                                    var applicationId = (await db.Applications_CreateApplicationAsync(
                                        appName,
                                        ReleaseNumberSchemes.MajorMinorRevision,
                                        null,
                                        BuildNumberSchemes.Sequential,
                                        true
                                    )).Value;

                                    // A second write sets the group chosen in the picker, since
                                    // the create call above takes no group.
                                    await db.Applications_EditApplicationAsync(
                                        applicationId,
                                        appName,
                                        null,
                                        txtGroup.GetOrCreateApplicationGroup(null)
                                    );

                                    // Both plans are stored as Deployment-type plans named "Build"
                                    // and "Deploy", which differ only in the skeleton blocks
                                    // BuildAutoGeneratedPlan writes.
                                    if (chkCreatePlans.Checked)
                                    {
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
                                    }

                                    if (chkCreatePipeline.Checked)
                                    {
                                        var pipeline = new Pipeline
                                        {
                                            Name = "Release",
                                            EnforceStageSequence = true,
                                            PostDeploymentOptions = new PipelinePostDeploymentOptions
                                            {
                                                CreateRelease = true,
                                                DeployRelease = true
                                            }
                                        };

                                        // Stage targets name a plan but no environment; "Build"
                                        // and "Deploy" match the plan names used above.
                                        var buildStage = new PipelineStage { Name = "Build" };
                                        buildStage.Targets.Add(new PipelineStageTarget
                                        {
                                            PlanName = "Build"
                                        });
                                        pipeline.Stages.Add(buildStage);

                                        // Yields four stages in the order Build, Integration,
                                        // Testing, Production, each stage after the first running
                                        // the "Deploy" plan.
                                        foreach (var environmentName in new[] { "Integration", "Testing", "Production" })
                                        {
                                            var stage = new PipelineStage { Name = environmentName };
                                            stage.Targets.Add(new PipelineStageTarget
                                            {
                                                PlanName = "Deploy"
                                            });
                                            pipeline.Stages.Add(stage);
                                        }

                                        // Created on the same context, so the pipeline is written
                                        // inside the open transaction before the commit.
                                        API.Pipelines.WithContext(db).CreatePipeline(pipeline, applicationId, true);
                                    }

                                    // The commit comes only after every write has succeeded;
                                    // closing the modal then sends the browser to the new
                                    // application's overview.
                                    db.CommitTransaction();
                                    this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(applicationId));
                                }
                                catch (Exception ex)
                                {
                                    // Shows the exception text and leaves the dialog open;
                                    // CommitTransaction is never reached on this path.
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
        /// Returns the plan script as bytes: a header block that logs a message and sleeps 3
        /// seconds, followed by four empty titled blocks for either a build or a deployment.
        /// </summary>
        private static byte[] BuildAutoGeneratedPlan(bool buildPlan)
        {
            using (var buffer = new MemoryStream(1024))
            using (var writer = new StreamWriter(buffer, PrivobexLib.UTF8Encoding))
            {
                var scriptWriter = new ScriptWriter(writer);

                // The header block's log text embeds the local time at which the plan was
                // generated.
                new AnonymousBlockStatement(
                    new ScopedStatementBlock(
                        new LogStatement(LogLevel.Information, $"This plan was auto-generated on {DateTime.Now}; you may visit the Plans page to modify it."),
                        new ActionStatement("Sleep", new Dictionary<string, string> { ["Seconds"] = "3" })
                    )
                )
                {
                    // buildPlan picks the word used twice; for example, true gives "sample build
                    // plan ... existing build process".
                    Description = $"This is a sample {(buildPlan ? "build" : "deployment")} plan; you can add operations directly to this example plan or delete the whole plan to start from scratch to match your existing {(buildPlan ? "build" : "deployment")} process."
                }.Write(scriptWriter);

                if (buildPlan)
                {
                    WriteSkeletonBuildPlan(scriptWriter);
                }
                else
                {
                    WriteSkeletonDeploymentPlan(scriptWriter);
                }

                // StreamWriter buffers its output, so without this flush ToArray could miss the
                // tail of the script.
                writer.Flush();
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Writes the build skeleton in this order: get source, compile, test, capture artifact.
        /// </summary>
        private static void WriteSkeletonBuildPlan(ScriptWriter writer)
        {
            AddBlock(writer, "Get Source", "Fetch code changes from your source control system in order to build and run tests against them.");
            AddBlock(writer, "Compile Project", "Run a familiar build tool such as MSBuild, Maven, make, etc., pull packages & libraries, lint your code, and/or set version numbers.");
            AddBlock(writer, "Run Tests", "Execute unit tests, static analysis tools, or capture reports.");
            AddBlock(writer, "Capture Artifact", "Create a build artifact from the build output once all tests pass.");
        }

        /// <summary>
        /// Writes the deployment skeleton as stop, deploy artifact, deploy configuration, start, so
        /// services are restarted last.
        /// </summary>
        private static void WriteSkeletonDeploymentPlan(ScriptWriter writer)
        {
            AddBlock(writer, "Stop Services", "Ensure that existing services, websites, containers, or clusters are stopped before deployment.");
            AddBlock(writer, "Deploy Artifact", "Deploy the captured artifact from the build plan to a target directory, server, container, cloud service, etc.");
            AddBlock(writer, "Deploy Configuration Files", "Deploy application configuration files that pertain to the target server, stage, or environment.");
            AddBlock(writer, "Start Services", "Start the services that were stopped at the beginning of this deployment plan.");
        }

        /// <summary>
        /// Each block has an empty scoped body and a description made of the title, a newline, then
        /// the explanation; for example, "Run Tests" is followed by its sentence on the next line.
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
