/*
 * Sets a scalar, vector or map variable on a release, or on one build of it, from an execution.
 * ExecuteAsync first resolves the release from the release number or the context, then finds a
 * matching active build when a build number is given. It then encodes the value and writes it as a
 * build or a release variable. GetDescription builds the operation's editor text from raw
 * configuration values and does no lookups.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AH;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using static Privobex.PrivobexLib;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    /// <summary>
    /// Both VariableName and VariableValue are required, while ReleaseNumber and BuildNumber are
    /// optional and pick the variable's target.
    /// </summary>
    [ScriptAlias("Set-ReleaseVariable")]
    [DisplayName("Set Release Variable")]
    [Description("Creates or updates a variable on a release or build.")]
    [DefaultProperty(nameof(VariableName))]
    [Tag("buildmaster")]
    [Tag("releases")]
    public sealed class SetReleaseVariableOperation : ExecuteOperation
    {
        [Required]
        [ScriptAlias("Variable")]
        [DisplayName("Variable name")]
        public string VariableName { get; set; }

        [Required]
        [ScriptAlias("Value")]
        [DisplayName("Variable value")]
        public RuntimeValue VariableValue { get; set; }

        [ScriptAlias("Release")]
        [DisplayName("Release number")]
        [PlaceholderText("$ReleaseNumber")]
        public string ReleaseNumber { get; set; }

        [ScriptAlias("Build")]
        [ScriptAlias("Package", Obsolete = true)]
        [DisplayName("Build number")]
        [PlaceholderText("none (create as release variable)")]
        public string BuildNumber { get; set; }

        /// <summary>
        /// Picks one of four phrasings from which of ReleaseNumber and BuildNumber are empty,
        /// reading each value by its property name from the configuration.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            var valueSegment = new RichDescription("Set ", new Hilite("$" + (string)config["VariableName"]), " = ", new Hilite((string)config["VariableValue"]));

            if (string.IsNullOrEmpty((string)config["ReleaseNumber"]) && string.IsNullOrEmpty((string)config["BuildNumber"]))
            {
                return new ExtendedRichDescription(
                    valueSegment,
                    new RichDescription("on current release")
                );
            }
            else if (string.IsNullOrEmpty((string)config["BuildNumber"]))
            {
                return new ExtendedRichDescription(
                    valueSegment,
                    new RichDescription("on release ", new Hilite((string)config["ReleaseNumber"]))
                );
            }
            else if (string.IsNullOrEmpty((string)config["ReleaseNumber"]))
            {
                return new ExtendedRichDescription(
                    valueSegment,
                    new RichDescription("on build #", config["BuildNumber"], " of current release")
                );
            }
            else
            {
                return new ExtendedRichDescription(
                    valueSegment,
                    new RichDescription("on build #", config["BuildNumber"], " of release ", new Hilite((string)config["ReleaseNumber"]))
                );
            }
        }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // Release and build lookups need the application and release ids that only a
            // BuildMaster context carries, so any other context is refused.
            if (context is not IBuildMasterContext bmContext)
                throw new NotSupportedException($"An instance of {nameof(IBuildMasterContext)} is required for this operation");

            // A non-empty build number makes this a build variable, and that choice steers both
            // the build lookup and the final write.
            bool buildVar = !string.IsNullOrEmpty(this.BuildNumber);

            using var db = new Context();

            Releases_Slim release = null;

            // An explicit release number is looked up in the context's application, so it needs an
            // application in context and must match an existing release.
            if (!string.IsNullOrEmpty(this.ReleaseNumber))
            {
                if (bmContext.ApplicationId == null)
                    throw new ExecutionFailureException("Release number cannot be specified if there is no application in context.");

                release = await db.Releases_GetReleaseSlimAsync(bmContext.ApplicationId, this.ReleaseNumber);
                if (release == null)
                    throw new ExecutionFailureException($"Release {this.ReleaseNumber} not found.");
            }
            else
            {
                // A build number alone may be given with no release in context, in which case the
                // build is looked up across the whole application. A release variable, however,
                // needs a release in context.
                if (!buildVar && bmContext.ReleaseId == null)
                    throw new ExecutionFailureException("There is no release in context and ReleaseNumber was not specified.");

                if (bmContext.ReleaseId != null)
                    release = await db.Releases_GetReleaseSlimByIdAsync(bmContext.ReleaseId);
            }

            Builds_Extended build;
            if (buildVar)
            {
                // With a known release, only that release's active builds are searched. Otherwise
                // the search covers all active builds of the application in context.
                var builds = release != null
                    ? await db.Builds_GetBuildsForReleaseAsync(release.Release_Id, "Active")
                    : await db.Builds_GetBuildsAsync(bmContext.ApplicationId, BuildStatus_Name: "Active");

                // Build numbers are compared without regard to case, so "1a" matches a build
                // numbered "1A", and the first match in the returned list is used.
                build = builds.FirstOrDefault(
                    b => string.Equals(b.Build_Number, this.BuildNumber, StringComparison.OrdinalIgnoreCase)
                );

                if (build == null)
                    throw new ExecutionFailureException($"Build {this.BuildNumber} of release {release?.Release_Name ?? "(none)"} not Active or not found.");
            }
            else
            {
                build = null;
            }

            this.LogInformation($"Setting {this.VariableName} {(buildVar ? "build" : "release")} variable...");

            // When no build was chosen, release was already set by one of the earlier branches, so
            // the release name can serve as the fallback here.
            this.LogDebug($"Release: {build?.Release_Name ?? release.Release_Name}");
            this.LogDebug($"Build: {build?.Build_Number ?? "<null>"}");

            // The value's type is stored as a one-letter code: S for scalar, V for vector and M
            // for map.
            string valueType = AH.Switch<RuntimeValueType, string>(this.VariableValue.ValueType)
                .Case(RuntimeValueType.Scalar, "S")
                .Case(RuntimeValueType.Vector, "V")
                .Case(RuntimeValueType.Map, "M")
                .End();

            byte[] bytes;
            // The value is written out in its processed-string text form, and that text is stored
            // as UTF-8 bytes.
            using (var writer = new StringWriter())
            {
                ProcessedString.FromRuntimeValue(this.VariableValue).Write(writer);
                bytes = UTF8Encoding.GetBytes(writer.ToString());
            }

            // The same buildVar flag that required a build above now chooses the target, so build
            // is set whenever this branch runs.
            if (buildVar)
            {
                db.Variables_CreateOrUpdateBuildVariable(build.Build_Id, this.VariableName, (string)valueType, bytes, false, false);
            }
            else
            {
                db.Variables_CreateOrUpdateReleaseVariable(release.Release_Id, this.VariableName, (string)valueType, bytes, false, false);
            }

            this.LogInformation("Variable set.");
        }
    }
}
