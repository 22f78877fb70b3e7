/*
 * Builds a modal form that creates an empty application from a name, an optional group and a raft,
 * and can add starter Build and Deploy plans and a Release pipeline. On Create, the handler
 * rejects any name already in the application cache. Otherwise it opens a raft repository, then
 * creates and edits the application inside one database transaction and writes the chosen raft
 * items. It commits the transaction, then commits the raft for rafts that are not database-backed,
 * and sends the user to the new application's overview. Plan bytes come from
 * BuildAutoGeneratedPlan, which writes a header block followed by four titled, empty blocks
 * through a ScriptWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.ExecutionEngine;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [ModalPage]
    [PageTitle("Create Blank Application")]
    [CanonicalUrl("/administration/applications/create-blank")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Applications_Create)]
    internal sealed class CreateBlankApplicationPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Takes no arguments, so the URL comes only from the page type; the Blank Application tile
        /// on CreateNewApplication62Page links here.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateBlankApplicationPage>();

        /// <summary>
        /// The group list is loaded once, when the controls are built; the Create handler opens its
        /// own Context because this one is disposed as soon as the groups are read.
        /// </summary>
        protected override async Task CreateChildControlsAsync()
        {
            var txtName = new ValidatingTextBox { Required = true };
            var chkCreatePipeline = new SimpleCheckBox
            {
                Checked = true,
                Text = "Create initial pipeline"
            };
            var chkCreatePlans = new SimpleCheckBox
            {
                Checked = true,
                Text = "Create initial deployment plans"
            };

            ApplicationGroupPicker txtGroup;
            bool hasGroups;
            using (var db = new Context())
            {
                IList<ApplicationGroups> groups = await db.ApplicationGroups_GetApplicationGroupsAsync();
                txtGroup = new ApplicationGroupPicker(groups);
                // The group field is hidden when there are no groups, but
                // GetOrCreateApplicationGroup is still called at create time.
                hasGroups = groups.Count > 0;
            }

            // Each raft name serves as both the option text and its value; the field is shown only
            // when there is more than one raft.
            Select ddlRafts = new Select(from r in DB.Rafts_GetRafts() select new Option(r.Raft_Name, r.Raft_Name));

            // The box starts hidden; the duplicate-name path and the exception path both make it
            // visible and add a paragraph to it.
            var ctlError = new InfoBox
            {
                BoxType = InfoBoxType.Warning,
                Visible = false
            };

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Name:", txtName),
                new SlimFormField("Group membership:", txtGroup) { Visible = hasGroups },
                new SlimFormField(
                    "Options:",
                    new Div(chkCreatePipeline),
                    new Div(chkCreatePlans)
                ),
                new SlimFormField("Raft:", ddlRafts) { Visible = ddlRafts.Items.Count > 1 },
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Create",
                        ClickAsync = async () =>
                        {
                            // The name is trimmed before the cache lookup, so " App " is checked,
                            // and later created, as "App".
                            var appName = txtName.Text.Trim();
                            var existingApp = ApplicationCache.GetApplication(appName);
                            // Any cached application with this name blocks creation, whether it is
                            // active or not, and the modal stays open.
                            if (existingApp != null)
                            {
                                ctlError.Visible = true;
                                // The word "inactive" is added only when Active_Indicator is
                                // false; Target "_top" makes the link open outside the modal
                                // frame.
                                ctlError.Controls.Add(
                                    new P(
                                        "Application names must be unique, and there is already an " +
                                        (existingApp.Active_Indicator ? "" : "inactive") +
                                        " application named ",
                                        new A(ApplicationOverviewPage.BuildUrl(existingApp.Application_Id), existingApp.Application_Name) { Target = "_top" },
                                        "."
                                    )
                                );
                                return;
                            }
                            else
                            {
                                using (var db = new Context())
                                {
                                    // An empty selection falls back to RaftId.DefaultRaftId;
                                    // otherwise the raft id is built from the selected raft name.
                                    var raftId = string.IsNullOrEmpty(ddlRafts.SelectedValue) ? RaftId.DefaultRaftId : new RaftId(ddlRafts.SelectedValue);
                                    var raft = Factory.CreateRaft(raftId);

                                    // A raft that is not database-backed is replaced by a
                                    // repository scoped to the new application name, and the
                                    // unscoped instance is disposed at once. A database raft is
                                    // scoped further down instead, once the application id exists.
                                    if (!(raft is DatabaseRaftRepository2))
                                    {
                                        var rubbishRaft = raft;
                                        raft = await raft.GetProjectScopedRaftRepositoryAsync(appName);
                                        rubbishRaft.Dispose();
                                    }

                                    // The transaction covers the create, the edit and, through the
                                    // shared context, writes to a database raft, so a failure
                                    // undoes all of them together.
                                    db.BeginTransaction();
                                    try
                                    {
                                        // New applications get Major.Minor.Revision release
                                        // numbers and sequential build numbers; .Value unwraps the
                                        // id that the create call returns.
                                        var applicationId = (await db.Applications_CreateApplicationAsync(
                                            appName,
                                            ReleaseNumberSchemes.MajorMinorRevision,
                                            BuildNumberSchemes.Sequential
                                        )).Value;

                                        // This second call attaches the group and the raft;
                                        // AH.NullIf stores an empty raft selection as null instead
                                        // of an empty string.
                                        await db.Applications_EditApplicationAsync(
                                            applicationId,
                                            appName,
                                            null,
                                            txtGroup.GetOrCreateApplicationGroup(null),
                                            null,
                                            null,
                                            null,
                                            AH.NullIf(ddlRafts.SelectedValue, string.Empty)
                                        );

                                        // These must be set before any raft write below, so that a
                                        // database raft writes under the new application id and
                                        // joins the open transaction.
                                        if (raft is DatabaseRaftRepository2 db62Repo)
                                        {
                                            db62Repo.ApplicationId = applicationId;
                                            db62Repo.DbContext = db;
                                        }

                                        // The plan names "Build" and "Deploy" must match the
                                        // PlanName targets that the pipeline below refers to.
                                        if (chkCreatePlans.Checked)
                                        {
                                            await raft.WriteRaftItemAsync(RaftItemType.Plan, "Build", BuildAutoGeneratedPlan(true));
                                            await raft.WriteRaftItemAsync(RaftItemType.Plan, "Deploy", BuildAutoGeneratedPlan(false));
                                        }

                                        if (chkCreatePipeline.Checked)
                                        {
                                            // Stages are enforced in sequence, and after a
                                            // deployment the pipeline is set to create and deploy
                                            // a release.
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
                                            // The stages end up in the order Build, Integration,
                                            // Testing, Production: the first targets the Build
                                            // plan and the other three target Deploy.
                                            var buildStage = new PipelineStage
                                            {
                                                Name = "Build"
                                            };
                                            buildStage.Targets.Add(new PipelineStageTarget { PlanName = "Build" });
                                            pipeline.Stages.Add(buildStage);

                                            foreach (var stageName in new[] { "Integration", "Testing", "Production" })
                                            {
                                                var stage = new PipelineStage
                                                {
                                                    Name = stageName
                                                };

                                                stage.Targets.Add(new PipelineStageTarget { PlanName = "Deploy" });
                                                pipeline.Stages.Add(stage);
                                            }

                                            // The pipeline is stored as JSON under its own name,
                                            // "Release".
                                            await raft.WriteRaftItemAsync(RaftItemType.Pipeline, pipeline.Name, pipeline.ToJson());
                                        }

                                        // The database commits first; only a file-style raft needs
                                        // its own commit, because a database raft's writes were
                                        // already part of the transaction.
                                        db.CommitTransaction();

                                        if (!(raft is DatabaseRaftRepository2))
                                            await raft.CommitAsync(this.User.UserInfo);

                                        // On success the modal closes and the user goes to the new
                                        // application's overview.
                                        this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(applicationId));
                                    }
                                    catch (System.Exception ex)
                                    {
                                        // On any exception the transaction is rolled back and the
                                        // exception message is shown in the warning box, and the
                                        // modal stays open.
                                        db.RollbackTransaction();
                                        ctlError.Visible = true;
                                        ctlError.Controls.Add(new P(ex.Message));
                                    }
                                    finally
                                    {
                                        // This disposes the current raft instance, which is the
                                        // scoped repository when the raft is not database-backed.
                                        raft?.Dispose();
                                    }
                                }
                            }
                        }
                    },
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Returns the plan script as UTF-8 bytes: first a header block that logs a note and runs a
        /// 3-second Sleep action, then the four build or deployment skeleton blocks.
        /// </summary>
        private static byte[] BuildAutoGeneratedPlan(bool buildPlan)
        {
            // 1024 is only the starting capacity; the MemoryStream grows if the script is longer.
            using (var stream = new MemoryStream(1024))
            {
                using (var sw = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
                {
                    var writer = new ScriptWriter(sw);

                    var header = new AnonymousBlockStatement(
                        new ScopedStatementBlock(
                            new LogStatement(LogLevel.Information, $"This plan was auto-generated on {DateTime.Now}; you may visit the Plans page to modify it."),
                            new ActionStatement("Sleep", new Dictionary<string, string> { ["Seconds"] = "3" })
                        )
                    )
                    {
                        Description = $"This is a sample {(buildPlan ? "build" : "deployment")} plan; you can add operations directly to this example plan or " +
                            $"delete the whole plan to start from scratch to match your existing {(buildPlan ? "build" : "deployment")} process."
                    };
                    header.Write(writer);

                    if (buildPlan)
                        WriteSkeletonBuildPlan(writer);
                    else
                        WriteSkeletonDeploymentPlan(writer);

                    // The flush pushes the StreamWriter's buffered text into the MemoryStream;
                    // without it, ToArray could return a partial or empty script.
                    sw.Flush();
                    return stream.ToArray();
                }
            }
        }
        /// <summary>
        /// Writes four empty blocks in build order; each one carries only a title and a hint in its
        /// description.
        /// </summary>
        private static void WriteSkeletonBuildPlan(ScriptWriter writer)
        {
            AddBlock(
                writer,
                "Get Source",
                "Fetch code changes from your source control system in order to build and run tests against them."
            );
            AddBlock(
                writer,
                "Compile Project",
                "Run a familiar build tool such as MSBuild, Maven, make, etc., " +
                "pull packages & libraries, lint your code, and/or set version numbers."
            );
            AddBlock(
                writer,
                "Run Tests",
                "Execute unit tests, static analysis tools, or capture reports."
            );
            AddBlock(
                writer,
                "Capture Artifact",
                "Create a build artifact from the build output once all tests pass."
            );
        }
        /// <summary>
        /// Writes four empty blocks in deployment order, stopping services first and starting them
        /// again last.
        /// </summary>
        private static void WriteSkeletonDeploymentPlan(ScriptWriter writer)
        {
            AddBlock(
                writer,
                "Stop Services",
                "Ensure that existing services, websites, containers, or clusters are stopped before deployment."
            );
            AddBlock(
                writer,
                "Deploy Artifact",
                "Deploy the captured artifact from the build plan to a target directory, server, container, cloud service, etc."
            );
            AddBlock(
                writer,
                "Deploy Configuration Files",
                "Deploy application configuration files that pertain to the target server, stage, or environment."
            );
            AddBlock(
                writer,
                "Start Services",
                "Start the services that were stopped at the beginning of this deployment plan."
            );
        }
        /// <summary>
        /// The description puts the title on the first line and the hint on the next, for example
        /// "Run Tests", a newline, then "Execute unit tests…".
        /// </summary>
        private static void AddBlock(ScriptWriter writer, string title, string description)
        {
            var block = new AnonymousBlockStatement(new ScopedStatementBlock());
            block.Description = title + System.Environment.NewLine + description;
            block.Write(writer);
        }
    }
}
