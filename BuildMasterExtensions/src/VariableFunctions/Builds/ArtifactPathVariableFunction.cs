/*
 * Resolves an artifact name to the full disk path of that artifact in the internal store, for use
 * from scripts. Evaluation needs a BuildMaster context. The build and release numbers each come
 * from the explicit parameter combined through AH.CoalesceString with the context's own build and
 * release numbers. The application comes from an explicit name or from the context. Together these
 * identify one build, whose artifact is then looked up by name. Each lookup that finds nothing
 * ends the call with null rather than an error.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    /// <summary>
    /// Represents a function that gets the full path for an artifact.
    /// </summary>
    [ScriptAlias("ArtifactPath")]
    [Description("gets the path within the internal disk store for the specified artifact")]
    [Note("This function should be avoided unless it's absolutely necessary to know the internal disk path; instead use Deploy-Artifact with DeployAsZipFile set to true, and then use that zip file.")]
    [Tag("builds")]
    public sealed class ArtifactPathVariableFunction : ScalarVariableFunction
    {
        /// <summary>
        /// Gets or sets the name of artifact.
        /// </summary>
        [DisplayName("artifactName")]
        [VariableFunctionParameter(0)]
        public string ArtifactName { get; set; }
        /// <summary>
        /// Gets or sets the build number that this artifact was created in.
        /// </summary>
        /// <remarks>
        /// This property defaults to the build number that is currently running.
        /// </remarks>
        [VariableFunctionParameter(1, Optional = true)]
        [ScriptAlias("buildNumber")]
        public string BuildNumber { get; set; }
        [VariableFunctionParameter(2, Optional = true)]
        [ScriptAlias("releaseNumber")]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(3, Optional = true)]
        [ScriptAlias("applicationName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// The lookups run in a fixed chain of application, then build, then artifact, and each
        /// step needs the result of the one before it.
        /// </summary>
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            // The context's build and release records are read on every call, even when explicit
            // numbers are given, because they are fetched as arguments before AH.CoalesceString
            // runs.
            string buildNumber = AH.CoalesceString(this.BuildNumber, DB.Builds_GetBuildById(bmContext.BuildId)?.Build_Number);
            string releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);

            int? applicationId = bmContext.ApplicationId;
            // Only a non-empty name replaces the context's application, so a whitespace-only name
            // still goes to the cache. If the cache has no such application, the id becomes null
            // and the call returns null; it does not fall back to the context's application.
            if (!string.IsNullOrEmpty(this.ApplicationName))
                applicationId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;

            if (applicationId == null)
                return null;

            var buildInfo = DB.Builds_GetBuild(applicationId.Value, AH.NullIf(releaseNumber, string.Empty), buildNumber);
            if (buildInfo == null)
                return null;

            // The artifact is looked up under the id of the build found above, not the context's
            // build id, so an explicit build, release or application number redirects the lookup.
            var artifact = Artifact.GetArtifact(buildInfo.Build_Id, this.ArtifactName);
            if (artifact == null)
                return null;

            return artifact.FullPath;
        }
    }
}
