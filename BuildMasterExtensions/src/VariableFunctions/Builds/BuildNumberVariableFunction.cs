/*
 * Returns a build number as a string for scripts, either the current build's or one taken from a
 * named release. Without a release number, only the context's build is consulted. With one, the
 * release is looked up in the named or contextual application, and its furthest or latest build
 * number is chosen. Unresolved inputs give an empty string rather than an error.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    /// <summary>
    /// Represents a function that gets the build number of the release.
    /// </summary>
    [ScriptAlias("BuildNumber")]
    [ScriptAlias("PackageNumber", Obsolete = true)]
    [Description("build number of the current or specified release")]
    [Tag("builds")]
    public sealed class BuildNumberVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        [ScriptAlias("releaseNum")]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        [ScriptAlias("furthestOrLatest")]
        [Description("Must be \"furthest\" or \"latest\"; the default is \"latest\".")]
        public string FurthestOrLatest { get; set; }
        [VariableFunctionParameter(2, Optional = true)]
        [ScriptAlias("appName")]
        public string ApplicationName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            // When no release number is given, FurthestOrLatest and ApplicationName are ignored
            // entirely.
            if (string.IsNullOrEmpty(this.ReleaseNumber))
            {
                if (bmContext.BuildId != null)
                    return DB.Builds_GetBuildById(bmContext.BuildId).Build_Number;

                return string.Empty;
            }

            int? applicationId = bmContext.ApplicationId;
            // A non-empty application name replaces the context's application. An unknown name
            // gives a null id and an empty result, not the context's application.
            if (!string.IsNullOrEmpty(this.ApplicationName))
                applicationId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;

            if (applicationId == null)
                return string.Empty;

            // The first extended record returned for the release is used. An empty result set
            // yields an empty string.
            var release = DB.Releases_GetRelease(applicationId, this.ReleaseNumber).Releases_Extended.FirstOrDefault();
            if (release == null)
                return string.Empty;

            // Only "furthest", in any letter case, selects the furthest build. Null, "latest" or
            // any other text selects the latest build.
            return string.Equals(FurthestOrLatest, "furthest", System.StringComparison.OrdinalIgnoreCase) ? release.Furthest_Build_Number : release.Latest_Build_Number;
        }
    }
}
