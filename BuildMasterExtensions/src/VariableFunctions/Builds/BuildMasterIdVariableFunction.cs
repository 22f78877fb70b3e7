/*
 * Returns the numeric id of an application, a release or a build, chosen by the Page text, for use
 * in scripts. The application is resolved first, then the release, then the build. Each stage
 * returns early once Page names it, so asking for "application" never touches releases. Explicit
 * names are looked up inside the resolved application, and blank ones fall back to the ids carried
 * by the context. Anything that cannot be resolved raises an argument error naming the parameter.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("BuildMasterId")]
    [Description("Gets the internal ID of the specified page.")]
    [Tag("builds")]
    public class BuildMasterIdVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(1)]
        [Description("Must be \"application\", \"release\", or \"build\"")]
        public string Page { get; set; }
        [VariableFunctionParameter(2, Optional = true)]
        public string ApplicationName { get; set; }
        [VariableFunctionParameter(3, Optional = true)]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(4, Optional = true)]
        public string BuildNumber { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            // Page is checked up front, so a missing page fails before any lookups run.
            if (string.IsNullOrWhiteSpace(this.Page))
                throw new VariableFunctionArgumentException("No such page specified", nameof(Page));


            int? applicationId;
            if (string.IsNullOrWhiteSpace(this.ApplicationName))
            {
                applicationId = bmContext?.ApplicationId;
            }
            else
            {
                applicationId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
            }

            if (applicationId == null)
                throw new VariableFunctionArgumentException("No such application: " + this.ApplicationName, nameof(ApplicationName));

            // Page is compared by exact, case-sensitive match. "Application" matches none of the
            // three pages and ends in the unknown-page error, but only after the application (and
            // for non-application pages, the release) have resolved.
            if (this.Page.Equals("application"))
            {
                return applicationId.Value;
            }

            int? releaseId;
            // The release is required even for the "build" page with no build number. Without an
            // explicit or contextual release, the call fails here and never reaches the context's
            // build id.
            if (string.IsNullOrWhiteSpace(this.ReleaseNumber))
            {
                releaseId = bmContext?.ReleaseId;
            }
            else
            {
                var release = DB.Releases_GetReleaseSlim(applicationId, ReleaseNumber);
                releaseId = release?.Release_Id;
            }

            if (releaseId == null)
                throw new VariableFunctionArgumentException("No such release: " + this.ReleaseNumber, nameof(ReleaseNumber));

            if (this.Page.Equals("release"))
            {
                return releaseId.Value;
            }

            if (this.Page.Equals("build"))
            {
                // A release number is needed to look up a build by number. When none was given, it
                // is read back from the release id resolved above.
                string releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(releaseId)?.Release_Number);

                int? buildId;
                if (string.IsNullOrWhiteSpace(this.BuildNumber))
                {
                    // Without a build number, the context's build id is returned as is, without
                    // checking that it belongs to the resolved release.
                    buildId = bmContext?.BuildId;
                }
                else
                {
                    var build = DB.Builds_GetBuild(applicationId, releaseNumber, this.BuildNumber);
                    buildId = build?.Build_Id;
                }

                if (buildId == null)
                    throw new VariableFunctionArgumentException($"No such build: {releaseNumber} (Build {BuildNumber})", nameof(BuildNumber));

                return buildId.Value;
            }

            // Any Page text other than the three exact values ends here, after the application and
            // release have been resolved.
            throw new VariableFunctionArgumentException("Unknown page specified: \"" + this.Page + "\"", nameof(Page));
        }
    }
}
