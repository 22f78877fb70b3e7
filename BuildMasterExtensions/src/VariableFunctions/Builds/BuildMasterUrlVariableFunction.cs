/*
 * Builds the web address of an application, release or build page from the configured base
 * address, for use in scripts. The base must be set in the system configuration and is normalised
 * to end in a slash. The application, release and build are resolved in turn, from explicit names
 * or from the context, and the address grows with each stage. Page decides where the growth stops,
 * so only the ids needed for that page must resolve. A missing base, an unresolved name or an
 * unknown page raises an argument error.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("BuildMasterUrl")]
    [Description("Gets the URL of the specified page.")]
    [Tag("builds")]
    public sealed class BuildMasterUrlVariableFunction : ScalarVariableFunction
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

            if (string.IsNullOrWhiteSpace(this.Page))
                throw new VariableFunctionArgumentException("No such page specified", nameof(Page));

            // The configured base is checked before any lookups, so the error about the missing
            // setting takes priority over errors about names.
            string baseUrl = BuildMasterConfig.System.BaseUrl;
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new VariableFunctionArgumentException(
                    "BaseUrl is not set in the Advanced settings.  Please set BaseUrl in Advanced settings prior to using this function."
                );
            // A trailing slash is added only when it is missing. Both a base "x" and a base "x/"
            // become "x/applications/…" and never "x//applications".
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";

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

            // With application id 5 and base "x/", the address so far is "x/applications/5". The
            // later stages append to it.
            baseUrl += "applications/" + applicationId;

            // The page names must match exactly, including case. Resolving the release below is
            // skipped for the application page.
            if (this.Page.Equals("application"))
            {
                return baseUrl;
            }
            
            int? releaseId;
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
                // With release id 12, this gives "x/applications/5/releases/release?releaseId=12".
                return baseUrl + "/releases/release?releaseId=" + releaseId.Value;
            }
            
            if (this.Page.Equals("build"))
            {
                // The release number is recovered only to find a build by number and to word the
                // error. The build address itself carries only the build id.
                string releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(releaseId)?.Release_Number);

                int? buildId;
                if (string.IsNullOrWhiteSpace(this.BuildNumber))
                {
                    // Without a build number, the context's build id is used as is, without
                    // checking it against the resolved release.
                    buildId = bmContext?.BuildId;
                }
                else
                {
                    var build = DB.Builds_GetBuild(applicationId, releaseNumber, this.BuildNumber);
                    buildId = build?.Build_Id;
                }

                if (buildId == null)
                    throw new VariableFunctionArgumentException($"No such build: {releaseNumber} (Build {BuildNumber})", nameof(BuildNumber));

                // With build id 40, this gives "x/applications/5/builds/build?buildId=40". The
                // release id is not part of the build address.
                return baseUrl + "/builds/build?buildId=" + buildId.Value;
            }

            // Any other page text ends here, once the application and release have been resolved.
            throw new VariableFunctionArgumentException("Unknown page specified: \"" + this.Page + "\"", nameof(Page));
        }
    }
}
