using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    /// <summary>
    /// Returns a list of all the artifacts in the current or specified build.
    /// </summary>
    [ScriptAlias("ArtifactsInBuild")]
    [Description("list of all the artifacts in the current or specified build")]
    [Tag("builds")]
    public sealed class ArtifactsInBuildVariableFunction : VectorVariableFunction
    {
        /// <summary>
        /// Gets or sets the build number that we want to list the artifacts for.
        /// </summary>
        /// <remarks>
        /// This property defaults to the build number that is currently running.
        /// </remarks>
        [VariableFunctionParameter(0, Optional = true)]
        [ScriptAlias("buildNumber")]
        public string BuildNumber { get; set; }
        /// <summary>
        /// Defaults to the release in the current context when null or empty.
        /// </summary>
        [VariableFunctionParameter(1, Optional = true)]
        [ScriptAlias("releaseNumber")]
        public string ReleaseNumber { get; set; }
        /// <summary>
        /// When set, replaces the context's application; an unknown name yields an empty list.
        /// </summary>
        [VariableFunctionParameter(2, Optional = true)]
        [ScriptAlias("applicationName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Returns the names of the artifacts in the build.
        /// </summary>
        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            // With no arguments the context's build is read directly by ID, skipping the
            // application and release lookups.
            if (string.IsNullOrEmpty(this.BuildNumber) && string.IsNullOrEmpty(this.ReleaseNumber) && string.IsNullOrEmpty(this.ApplicationName))
            {
                return DB.Artifacts_GetArtifactsForBuild(bmContext.BuildId)
                    .Select(a => a.Artifact_Name)
                    .ToList();
            }

            // Arguments that are given win; the rest come from the context, so a build number
            // alone pairs with the context's release.
            string buildNumber = AH.CoalesceString(this.BuildNumber, DB.Builds_GetBuildById(bmContext.BuildId)?.Build_Number);
            string releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);

            int? applicationId = bmContext.ApplicationId;
            if (!string.IsNullOrEmpty(this.ApplicationName))
                applicationId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;

            // Failed lookups give an empty list rather than an error.
            if (applicationId == null)
                return Enumerable.Empty<string>();

            var buildInfo = DB.Builds_GetBuild(applicationId, AH.NullIf(releaseNumber, string.Empty), buildNumber);
            if (buildInfo == null)
                return Enumerable.Empty<string>();

            return DB.Artifacts_GetArtifactsForBuild(buildInfo.Build_Id)
                .Select(a => a.Artifact_Name)
                .ToList();
        }
    }
}
