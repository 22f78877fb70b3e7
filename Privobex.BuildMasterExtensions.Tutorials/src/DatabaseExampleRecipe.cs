/*
 * Seeds a sample application to show change scripts across two databases. It creates a database
 * deployable, releases 1.0 and 1.1, one provider for each of the first two workflow steps, and
 * change scripts loaded from embedded resources. It then runs the 1.0 scripts against both
 * databases and records a 1.0 build as promoted through both environments. After that it builds
 * the plans and creates an unpromoted 1.1 build. Execute drives the private helpers in an order
 * that matters: provider IDs must exist before the plans that reference them, and scripts must
 * exist before they are queried and run. All properties must be set before Execute is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Extensibility.Recipes;
using static Privobex.BuildMaster.Util;
using static Privobex.BuildMaster.Util.Recipes;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using DropDownList = System.Web.UI.WebControls.DropDownList;
using ListItem = System.Web.UI.WebControls.ListItem;
using TextBox = System.Web.UI.WebControls.TextBox;

namespace Privobex.BuildMasterExtensions.Tutorials.Database
{
    /// <summary>
    /// This is an example recipe that demonstrates the database features in BuildMaster, such as release-based
    /// change scripts and multiple-database promotions.  It was designed to run on a fresh BuildMaster installation.
    /// </summary>
    [RecipeProperties(
        "Whiskey Menu",
        "Creates an application that demonstrates database change script management between multiple databases. Two newly-created databases (on any supported platform) are required.",
        RecipeScopes.Server | RecipeScopes.Workflow | RecipeScopes.Application
    )]
    [WorkflowCreatingRequirements(MinimumEnvironmentCount = 2, MaximumEnvironmentCount = 2)]
    [CustomEditor(typeof(DatabaseExampleRecipeEditor))]
    public sealed class DatabaseExampleRecipe : RecipeBase, IApplicationCreatingRecipe, IWorkflowCreatingRecipe
    {
        /// <summary>
        /// Becomes the connection string of the provider for the first workflow step;
        /// ConnectionString2 goes to the second step.
        /// </summary>
        public string ConnectionString1 { get; set; }
        public string ConnectionString2 { get; set; }
        /// <summary>
        /// Must be a concrete DatabaseProviderBase subclass that implements IChangeScriptProvider
        /// and carries ProviderPropertiesAttribute. Execute casts instances to that interface, and
        /// the editor lists only such types.
        /// </summary>
        public Type DatabaseProviderType { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationGroup { get; set; }
        public int ApplicationId { get; set; }
        public string WorkflowName { get; set; }
        /// <summary>
        /// Only indexes 0 and 1 are read, so at least two entries are needed. They are passed where
        /// environment IDs are expected, for example as CreatePlan's environmentId and to
        /// Builds_CompletePromotion.
        /// </summary>
        public int[] WorkflowSteps { get; set; }
        public int WorkflowId { get; set; }

        public override void Execute()
        {
            // Indexes 0 and 1 are used later, so the workflow must have at least two steps;
            // WorkflowCreatingRequirements limits it to exactly two. The first step's
            // Next_Environment_Id is the promotion target further down.
            var environments = StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().WorkflowSteps_Extended.ToList();

            //create deployable
            int deployableId = (int)StoredProcs.Applications_CreateOrUpdateDeployable(null, this.ApplicationId, "Database", DeployableTypes.Other).Execute();

            //create two releases - 1.0, and 1.1
            string[] releaseNumbers = new[] { "1.0", "1.1" };
            // Each release is given an XML list that holds a single ReleaseDeployable element
            // tying the new deployable to it. Release 1.0 is created before 1.1.
            StoredProcs.Releases_CreateOrUpdateRelease(this.ApplicationId, releaseNumbers[0], this.WorkflowId, null, null, null,
                new System.Xml.Linq.XElement("ReleaseDeployables", new System.Xml.Linq.XElement("ReleaseDeployable", new System.Xml.Linq.XAttribute("Deployable_Id", deployableId), new System.Xml.Linq.XAttribute("InclusionType_Code", "I"))).ToString()
            ).ExecuteNonQuery();
            StoredProcs.Releases_CreateOrUpdateRelease(this.ApplicationId, releaseNumbers[1], this.WorkflowId, null, null, null,
                new System.Xml.Linq.XElement("ReleaseDeployables", new System.Xml.Linq.XElement("ReleaseDeployable", new System.Xml.Linq.XAttribute("Deployable_Id", deployableId), new System.Xml.Linq.XAttribute("InclusionType_Code", "I"))).ToString()
            ).ExecuteNonQuery();

            //create database providers - one for each environment (as supplied by the user)
            int databaseProvider1Id = this.CreateProvider(environments[0], deployableId, this.ConnectionString1);
            // The two provider IDs are kept for the initialization block below and for the Execute
            // Change Scripts actions of each environment's plan.
            int databaseProvider2Id = this.CreateProvider(environments[1], deployableId, this.ConnectionString2);

            // Must run before the block below, because that block reads release 1.0's scripts back
            // from the database.
            this.CreateChangeScripts(deployableId);

            //initiailize databases - this won't throw exceptions if they're already initialized, because the recipe
            //editor should've confirmed that the database has never been used before.
            try
            {
                //initialize database 1
                using (var dbProvider = Privobex.BuildMaster.Util.Providers.CreateProviderFromId<DatabaseProviderBase>(databaseProvider1Id))
                using (var dbProvider2 = Privobex.BuildMaster.Util.Providers.CreateProviderFromId<DatabaseProviderBase>(databaseProvider2Id))
                {
                    //get last release executed
                    var releaseNo = StoredProcs.Releases_GetSortableReleaseNumber(this.ApplicationId, releaseNumbers[0], null).Execute().Value;

                    //get scripts to run
                    var scripts = StoredProcs.DatabaseChangeScripts_GetChangeScripts(this.ApplicationId, releaseNumbers[0], "N", null).Execute();
                    // Each release 1.0 script is run on both databases inside the same loop, under
                    // the sortable release number. The first exception ends the loop and is
                    // discarded by the empty catch, so later scripts are not attempted.
                    foreach (var script in scripts)
                    {
                        ((IChangeScriptProvider)dbProvider).ExecuteChangeScript(releaseNo, script.Script_Id, script.Script_Name, script.Script_Text);
                        ((IChangeScriptProvider)dbProvider2).ExecuteChangeScript(releaseNo, script.Script_Id, script.Script_Name, script.Script_Text);
                    }
                }
            }
            catch
            {
                //do nothing; they're already initialized
            }

            //create builds and pretend like they've been promoted
            StoredProcs.Builds_CreateBuild(this.ApplicationId, releaseNumbers[0], YN.Yes, YN.Yes, null, "1", null, null, null, null).Execute();
            // Build "1" of release 1.0 is completed at the first step, promoted to the next
            // environment and completed at the second step. This makes it appear deployed through
            // both environments without running any plan.
            StoredProcs.Builds_CompletePromotion(this.ApplicationId, releaseNumbers[0], "1", this.WorkflowSteps[0], "Sample Build / Pushed Thru").Execute();
            StoredProcs.Builds_PromoteBuild(this.ApplicationId, releaseNumbers[0], "1", null, null, YN.No, null, environments[0].Next_Environment_Id, null, null).Execute();
            StoredProcs.Builds_CompletePromotion(this.ApplicationId, releaseNumbers[0], "1", this.WorkflowSteps[1], "Sample Build / Pushed Thru").Execute();
            StoredProcs.Releases_CreateOrUpdateReleaseNote(this.ApplicationId, releaseNumbers[0], null, "1", null, @"This build and release represents an ""older"" release that has already been deployed to production.").Execute();

            //environment 1Plans
            int plan1Id = this.CreatePlan(deployableId, this.WorkflowSteps[0], "Execute Change Scripts");
            // MungeInstance builds the action from an assembly-qualified type name and sets its
            // properties from the anonymous object. Here that is the first environment's provider
            // ID.
            this.AddAction(plan1Id, (ActionBase)Munging.MungeInstance("Privobex.BuildMaster.Extensibility.Actions.Database.ExecuteDatabaseChangeScriptsAction,BuildMasterExtensions", new { DatabaseProvider_Id = databaseProvider1Id }));

            // Plans 2 and 3 both belong to the first environment, and each downloads scripts and
            // then saves them as an artifact. They differ only in AllScripts and in the artifact
            // name.
            int plan2Id = this.CreatePlan(deployableId, this.WorkflowSteps[0], "Save All Change Scripts");
            this.AddAction(plan2Id, (ActionBase)Munging.MungeInstance("Privobex.BuildMaster.Extensibility.Actions.Database.DownloadChangeScriptsAction,BuildMasterExtensions", new { AllScripts = true }));
            this.AddAction(plan2Id, (ActionBase)Munging.MungeInstance("Privobex.BuildMaster.Extensibility.Actions.Artifacts.CreateArtifactAction,BuildMasterExtensions", new { FileName = "All-ChangeScripts" }));

            int plan3Id = this.CreatePlan(deployableId, this.WorkflowSteps[0], "Save Current Change Scripts");
            this.AddAction(plan3Id, (ActionBase)Munging.MungeInstance("Privobex.BuildMaster.Extensibility.Actions.Database.DownloadChangeScriptsAction,BuildMasterExtensions", new { AllScripts = false }));
            // Unlike plan 2's fixed name, this artifact name carries the %RELNO% token as a
            // literal string.
            this.AddAction(plan3Id, (ActionBase)Munging.MungeInstance("Privobex.BuildMaster.Extensibility.Actions.Artifacts.CreateArtifactAction,BuildMasterExtensions", new { FileName = @"%RELNO%-ChangeScripts" }));

            //environment 2Plans
            int plan4Id = this.CreatePlan(deployableId, this.WorkflowSteps[1], "Execute Change Scripts");
            // The second environment gets only an execute plan, pointed at the second provider.
            this.AddAction(plan4Id, (ActionBase)Munging.MungeInstance("Privobex.BuildMaster.Extensibility.Actions.Database.ExecuteDatabaseChangeScriptsAction,BuildMasterExtensions", new { DatabaseProvider_Id = databaseProvider2Id }));

            // Unlike the 1.0 build, this call passes DateTime.UtcNow in the fifth argument, and
            // the build is not promoted.
            StoredProcs.Builds_CreateBuild(this.ApplicationId, releaseNumbers[1], YN.Yes, YN.Yes, DateTime.UtcNow, "1", null, null, null, null).Execute();
        }

        /// <summary>
        /// Creates a database provider instance using the supplied configuration settings.
        /// </summary>
        /// <param name="workflowStep">The environment the database is in</param>
        /// <param name="deployableId">The deployable to associate the provider with</param>
        /// <param name="connectionString">The connection string to the database</param>
        private int CreateProvider(WorkflowSteps_Extended workflowStep, int deployableId, string connectionString)
        {
            // The stored provider is named after its environment, which is how the two providers
            // are told apart.
            string providerName = workflowStep.Environment_Name;
            string databaseProviderName = DatabaseProviderType.GetCustomAttribute<ProviderPropertiesAttribute>().Name;

            //create and save database provider instance
            DatabaseProviderBase databaseProvider = (DatabaseProviderBase)Activator.CreateInstance(DatabaseProviderType);
            // Only ConnectionString is set on the new instance before it is serialized with
            // SerializeToPersistedObjectXml and stored. Its ToString() becomes the stored
            // description.
            databaseProvider.ConnectionString = connectionString;

            // Passing null as the first argument creates a new provider record. The procedure's
            // return value is the new ID.
            int providerId = StoredProcs.Providers_CreateOrUpdateProvider(null, ProviderTypes.Database, null, providerName, databaseProvider.ToString(), Privobex.BuildMaster.Util.Persistence.SerializeToPersistedObjectXml(databaseProvider), YN.No).Execute().Value;

            //add database provider to environment, application and deployable
            StoredProcs.DatabaseChangeScripts_AddDatabaseProvider(providerId, ApplicationId, workflowStep.Environment_Id).Execute();

            // This ID is also the one linked to the application and environment just above.
            return providerId;
        }

        /// <summary>
        /// Creates a series of change scripts, pulled from the recipe assembly.
        /// </summary>
        /// <param name="deployableId">The deployable to associate the change scripts with</param>
        private void CreateChangeScripts(int deployableId)
        {
            // Captures the last two dot-separated segments before ".sql". For example,
            // "X.Scripts._1_1.AddColumn.sql" gives group 1 "_1_1", which becomes "1.1" after
            // Trim('_') and Replace, and group 2 "AddColumn". Resources that do not match are
            // skipped.
            Regex resourceRegex = new Regex(@"\.(?<1>[^\.]+)\.(?<2>[^\.]+)\.sql$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

            // Sorting compares strings, by release number and then by script name. That puts "1.0"
            // scripts ahead of "1.1", and alphabetical script names decide the order within a
            // release.
            var resourceViews = typeof(DatabaseExampleRecipe).Assembly.GetManifestResourceNames().ToList()
                .Select(r => new { ResourceName = r, Match = resourceRegex.Match(r) })
                .Where(r => r.Match.Success)
                .Select(r => new { ResourceName = r.ResourceName, ReleaseNumber = r.Match.Groups[1].Value.Trim('_').Replace('_', '.'), ScriptName = r.Match.Groups[2].Value })
                .OrderBy(s => s.ReleaseNumber)
                .ThenBy(s => s.ScriptName);

            // Scripts are created in the sorted order, which is the order the later queries see
            // them in.
            foreach (var resource in resourceViews)
            {
                using (var assemblyStream = typeof(DatabaseExampleRecipe).Assembly.GetManifestResourceStream(resource.ResourceName))
                using (var assemblyReader = new StreamReader(assemblyStream))
                {
                    // The whole resource text becomes the script body. The release number must
                    // name a release that exists, 1.0 or 1.1 as created in Execute.
                    StoredProcs.DatabaseChangeScripts_CreateNewChangeScript(this.ApplicationId, resource.ReleaseNumber, deployableId, resource.ScriptName, assemblyReader.ReadToEnd(), YN.Yes, null).Execute();
                }
            }
        }

        /// <summary>
        /// Creates a new plan.
        /// </summary>
        /// <param name="deployableId">The example database's deployable ID</param>
        /// <param name="environmentId">The environment ID the plan is being created for</param>
        /// <param name="planName">The name of the plan</param>
        private int CreatePlan(int deployableId, int environmentId, string planName)
        {
            // Creates an action group for the deployable and environment under the given name. Its
            // new ID comes back as an output value.
            var planResult = StoredProcs.Plans_CreatePlanActionGroup(
                deployableId,
                environmentId,
                ApplicationId,
                null,
                null,
                null,
                YN.Yes,
                planName,
                null,
                null,
                null,
                null
            );
            planResult.ExecuteNonQuery();

            // ActionGroup_Id is only filled once the procedure has executed. .Value throws if it
            // is still null.
            return planResult.ActionGroup_Id.Value;
        }

        /// <summary>
        /// Adds an action to a plan.
        /// </summary>
        /// <param name="planId">The plan ID to add the action to</param>
        /// <param name="action">The action to add</param>
        private int AddAction(int planId, ActionBase action)
        {
            // Remote actions pass 1 as the third argument and all others pass null. The display
            // name comes from ActionPropertiesAttribute, so an action type without that attribute
            // throws here.
            var result = StoredProcs.Plans_CreateOrUpdateAction(
                planId,
                null,
                action is RemoteActionBase ? 1 : (int?)null,
                null,
                action.ToString(),
                YN.No,
                Privobex.BuildMaster.Util.Persistence.SerializeToPersistedObjectXml(action),
                action.GetType().GetCustomAttribute<ActionPropertiesAttribute>().Name,
                YN.Yes,
                0,
                YN.No,
                null,
                null,
                null
            );
            result.ExecuteNonQuery();

            // Execute ignores this sequence number.
            return result.Action_Sequence.Value;
        }
    }
}
