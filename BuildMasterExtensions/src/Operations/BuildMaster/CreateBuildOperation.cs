/*
 * Creates a build for each resolved release of an application and can promote and deploy it to the
 * pipeline's first stage, as the concrete step of the shared create-or-deploy base. The base
 * resolves the application and release numbers and then calls CreateExecutionsAsync. For each
 * release, that method creates the build, writes any supplied build variables, and, when
 * DeployToFirstStage is set, promotes and deploys the build and collects the deployment execution
 * id. The base waits only on those ids, so builds that are created but not deployed are never
 * waited on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;
using MDB = Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [Tag("buildmaster")]
    [Tag("releases")]
    [ScriptAlias("Create-Build")]
    [ScriptAlias("Create-ReleasePackage", Obsolete = true)]
    [ScriptNamespace("BuildMaster", PreferUnqualified = true)]
    [DisplayName("Create Build")]
    [Description("Creates a new build in BuildMaster of an application, and optionally waits for it to complete.")]
    [Note("When all releases is specified, then a build in *each* release will be created.")]
    [Note("When FailIfCannotCreate is specified, the execution will halt if there are no valid builds to create; for example, if the targeted release number doesn't exist. Otherwise, a warning will be issued.")]
    [Example("Create-Build\n(\n    Application: Jalvoria.Packager,\n    ReleaseNumber: latest,\n    Variables: %(ReleaseCandidate: true, PackageType: $PackageType)\n);")]
    public sealed class CreateBuildOperation : CreateOrDeployBuildOperationBase
    {
        public CreateBuildOperation()
        {
        }

        [Required]
        [DisplayName("In application")]
        [ScriptAlias("Application")]
        [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
        public override string TargetApplicationName { get; set; }

        [DisplayName("For release number")]
        [ScriptAlias("ReleaseNumber")]
        [DefaultValue("latest")]
        [Description("This may be a specific release number, \"latest\" or \"all\".")]
        public override string ReleaseNumber { get; set; } 

        /// <summary>
        /// Passed to CreateBuildAsync for every release, including the single null release number
        /// that the base yields when ReleaseNumber is empty.
        /// </summary>
        [DisplayName("With pipeline")]
        [ScriptAlias("Pipeline")]
        [Description("This is used if ReleaseNumber is empty.")]
        public string PipelineName { get; set; }

        [DisplayName("Wait for execution")]
        [ScriptAlias("Wait")]
        [DefaultValue(true)]
        [Category("Execution")]
        public override bool WaitUntilExecutionCompletes { get; set; } = true;

        [DisplayName("Build variables")]
        [PlaceholderText("%(var1: 1000, var2: $HdarFsServer, ...)")]
        [ScriptAlias("Variables")]
        [FieldEditMode(FieldEditMode.Multiline)]
        public IDictionary<string, Privobex.ExecutionEngine.RuntimeValue> BuildVariables { get; set; }

        [DisplayName("Force past gate")]
        [ScriptAlias("ForcePromotion")]
        [Category("Execution")]
        public override bool Force { get; set; }

        [DisplayName("Deploy to first stage")]
        [ScriptAlias("DeployToFirstStage")]
        [DefaultValue(true)]
        [Category("Execution")]
        public bool DeployToFirstStage { get; set; } = true;

        /// <summary>
        /// Re-declared with new so that the base's protected flag becomes a public property that
        /// scripts can set. Reads and writes go straight to the base value, which the base uses to
        /// choose Error over Warning when nothing can be created.
        /// </summary>
        [DisplayName("Fail if nothing created")]
        [ScriptAlias("FailIfCannotCreate")]
        [Category("Execution")]
        public new bool FailIfCannotCreate
        {
            get { return base.FailIfCannotCreate; }
            set { base.FailIfCannotCreate = value; }
        }

        /// <summary>
        /// With DeployToFirstStage off, no execution ids are ever returned, so the base's "No
        /// executions were created" message is suppressed in that case instead of being logged on
        /// every run.
        /// </summary>
        protected override bool LogIfNoExecutionsCreated => this.DeployToFirstStage;

        protected override async Task<int[]> CreateExecutionsAsync(
            Applications_Extended application,
            string[] releaseNumbers
        )
        {
            var executionIds = new List<int>();
            // releaseNumbers may hold a single null entry when the application allows builds
            // without a release; the build is then created with a null release number.
            foreach (var releaseNumber in releaseNumbers)
            {
                this.LogDebug($"Creating build of {application.Application_Name} {releaseNumber}...");
                var model = await BuildModel.CreateBuildAsync(
                    application.Application_Id,
                    releaseNumber,
                    null,
                    this.PipelineName,
                    null,
                    null
                );

                if (this.BuildVariables != null)
                {
                    this.LogDebug("Setting build variables...");
                    foreach (var variable in this.BuildVariables)
                    {
                        this.LogDebug($"Setting {variable.Key}={variable.Value}...");
                        // The type code is "M" for a map, "V" for a vector and "S" for anything
                        // else. The value is stored as the UTF-8 bytes of its processed string
                        // form, keyed by the new build's id.
                        await MDB.Variables_CreateOrUpdateBuildVariableAsync(
                            model.BuildId,
                            variable.Key,
                            variable.Value.ValueType == Privobex.ExecutionEngine.RuntimeValueType.Map ? "M"
                                : variable.Value.ValueType == Privobex.ExecutionEngine.RuntimeValueType.Vector ? "V"
                                : "S",
                            PrivobexLib.UTF8Encoding.GetBytes(Privobex.ExecutionEngine.Variables.ProcessedString.FromRuntimeValue(variable.Value).ToString()),
                            YNIndicator.No,
                            YNIndicator.No
                        );
                    }
                }

                if (this.DeployToFirstStage)
                {
                    // Promotion targets Stages[0], the first stage of the build's pipeline, and
                    // passes Force to get past its gate; DeployBuildAsync then deploys the
                    // returned promotion id.
                    var promotionId = await model.PromoteBuildAsync(
                        model.Pipeline.Stages[0].Name,
                        null,
                        this.Force
                    );

                    var deployId = await model.DeployBuildAsync(  
                        promotionId,
                        null,
                        null
                    );

                    this.LogInformation($"Created {application.Application_Name} {releaseNumber} build {model.Build.Build_Number} (execution: #{deployId}).");
                    // Only deployed builds add an id, so the returned array can be shorter than
                    // releaseNumbers or empty.
                    executionIds.Add(deployId);
                }
                else
                {
                    this.LogInformation($"Created {application.Application_Name} {releaseNumber} build {model.Build.Build_Number}.");
                }
            }

            return executionIds.ToArray();
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            RichDescription desc;

            var release = config[nameof(this.ReleaseNumber)];
            // Follows the base's case-insensitive handling of "all" and "latest"; any other value,
            // including an empty one, is shown as a literal release.
            if (string.Equals(release, "all", StringComparison.OrdinalIgnoreCase))
                desc = new RichDescription("for ", new Hilite("all"), " active releases");
            else if (string.Equals(release, "latest", StringComparison.OrdinalIgnoreCase))
                desc = new RichDescription("for the ", new Hilite("latest"), " active release");
            else
                desc = new RichDescription("for release ", new Hilite(release));

            // The configured value is a string here, so the flag is compared with "True" ignoring
            // case; any other value leaves out the wait clause.
            if (string.Equals(bool.TrueString, config[nameof(this.WaitUntilExecutionCompletes)], StringComparison.OrdinalIgnoreCase))
                desc.AppendContent(" and wait until complete");

            return new ExtendedRichDescription(
                new RichDescription("Create Build in ", new Hilite(config[nameof(this.TargetApplicationName)])),
                desc
            );
        }
    }
}
