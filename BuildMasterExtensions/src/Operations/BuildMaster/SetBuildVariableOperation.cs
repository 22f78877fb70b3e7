/*
 * Creates or updates a named variable stored on a build. The target build is resolved from an
 * optional release number and build number, and falls back to the release and build in the
 * BuildMaster context. The runtime value is classified as scalar, vector or map, serialized as
 * UTF-8 text, and saved against the resolved build's id. Lookup failures throw
 * ExecutionFailureException instead of only logging.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [ScriptAlias("Set-BuildVariable")]
    [DisplayName("Set Build Variable")]
    [Description("Creates or updates a variable on a build.")]
    [DefaultProperty(nameof(VariableName))]
    [Tag("buildmaster")]
    [Tag("releases")]
    [Tag("builds")]
    public sealed class SetBuildVariableOperation : ExecuteOperation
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
        [DisplayName("Build number")]
        [PlaceholderText("$BuildNumber")]
        public string BuildNumber { get; set; }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            var shortDescription = new RichDescription(
                "Set ", new Hilite("$" + config[nameof(this.VariableName)]),
                " = ", new Hilite(config[nameof(this.VariableValue)])
            );

            // Any non-empty BuildNumber selects the third form, and giving only a release selects
            // the second. With neither set, the text says the current build.
            if (string.IsNullOrEmpty(config[nameof(this.ReleaseNumber)]) && string.IsNullOrEmpty(config[nameof(this.BuildNumber)]))
                return new ExtendedRichDescription(shortDescription, new RichDescription("on current build"));
            else if (string.IsNullOrEmpty(config[nameof(this.BuildNumber)]))
                return new ExtendedRichDescription(shortDescription, new RichDescription("on $BuildNumber of release ", new Hilite(config[nameof(this.ReleaseNumber)])));
            else
                return new ExtendedRichDescription(shortDescription, new RichDescription("on build #", config[nameof(this.BuildNumber)], " of release ", new Hilite(config[nameof(this.ReleaseNumber)])));
        }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            if (!(context is IBuildMasterContext bmContext))
            {
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this operation.");
            }

            using (var db = new Context())
            {
                Releases_Slim release;
                // An explicit release number is looked up within the context application, so it
                // needs an ApplicationId and must exist, or the operation fails.
                if (!string.IsNullOrEmpty(this.ReleaseNumber))
                {
                    if (bmContext.ApplicationId == null)
                        throw new ExecutionFailureException("Release number cannot be specified if there is no application in context.");

                    release = await db.Releases_GetReleaseSlimAsync(bmContext.ApplicationId, this.ReleaseNumber);
                    if (release == null)
                        throw new ExecutionFailureException("Release " + this.ReleaseNumber + " not found.");
                }
                else
                {
                    // Without an explicit number, the release comes from the context ReleaseId.
                    // The null check on release below handles the case where this gives no
                    // release.
                    release = await db.Releases_GetReleaseSlimByIdAsync(bmContext.ReleaseId);
                }

                Builds_Extended build;
                // An explicit build number is matched without regard to case, and only among
                // Active builds. The search covers the resolved release's builds, or the
                // application's builds when there is no release.
                if (!string.IsNullOrEmpty(this.BuildNumber))
                {
                    IEnumerable<Builds_Extended> builds;
                    if (release != null)
                        builds = await db.Builds_GetBuildsForReleaseAsync(release.Release_Id, "Active", null);
                    else
                        builds = await db.Builds_GetBuildsAsync(bmContext.ApplicationId, null, "Active", null);

                    build = builds.FirstOrDefault(b => string.Equals(b.Build_Number, this.BuildNumber, StringComparison.OrdinalIgnoreCase));
                    if (build == null)
                        throw new ExecutionFailureException($"Build {this.BuildNumber} of release {release?.Release_Name ?? "(none)"} not Active or not found.");
                }
                else
                {
                    // Without an explicit build number, the build is the one running in this
                    // context.
                    build = await db.Builds_GetBuildByIdAsync(bmContext.BuildId);
                }

                this.LogDebug("Release: " + build.Release_Name);
                this.LogDebug("Build: " + build.Build_Number);

                // The stored type code is S, V or M, and any other value type falls back to S.
                var variableType = VariableValue.ValueType switch
                {
                    RuntimeValueType.Scalar => "S",
                    RuntimeValueType.Vector => "V",
                    RuntimeValueType.Map => "M",
                    _ => "S"
                };

                byte[] valueBytes;
                using (var stream = new MemoryStream())
                {
                    // The writer uses a 16-byte buffer and leaves the MemoryStream open, so
                    // disposing the writer flushes its bytes without closing the stream.
                    using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding, 16, true))
                    {
                        ProcessedString.FromRuntimeValue(VariableValue).Write(writer);
                    }

                    // ToArray must run after the writer's using block has ended, because otherwise
                    // bytes still held in the writer's buffer would be missing.
                    valueBytes = stream.ToArray();
                }

                // The value is saved against the resolved Build_Id, so it may go to a build other
                // than the one running. Both YNIndicator arguments are passed as false.
                await db.Variables_CreateOrUpdateBuildVariableAsync(
                    build.Build_Id,
                    VariableName,
                    variableType,
                    valueBytes,
                    (YNIndicator)false,
                    (YNIndicator)false
                );

                this.LogInformation("Variable set.");
            }
        }
    }
}
