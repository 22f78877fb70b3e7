/*
 * Provides a shared base for script functions that report one value about a build. It first
 * resolves which build is meant and then hands that build record to a subclass. The application,
 * release and build are resolved in that order, and each later step depends on the earlier ones.
 * An explicitly named item that cannot be found raises an argument error naming the faulty
 * parameter. An omitted item falls back to the current context.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    public abstract class BuildInfoVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        public string BuildNumber { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(2, Optional = true)]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Subclasses receive a build record that is never null and return the value to report.
        /// When no build record is found, the caller returns an empty string without calling this.
        /// </summary>
        protected abstract object EvaluateScalar(Builds_Extended build);

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            int? applicationId;
            // Blank or whitespace-only names use the context's application. If the context has
            // none, the error below shows an empty name.
            if (string.IsNullOrWhiteSpace(this.ApplicationName))
            {
                applicationId = bmContext.ApplicationId;
            }
            else
            {
                applicationId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
            }

            if (applicationId == null)
                throw new VariableFunctionArgumentException("No such application: " + this.ApplicationName, nameof(ApplicationName));

            Releases_Slim release = null;
            // An explicit release must exist within the resolved application. Otherwise the
            // context's release is used if there is one, and release may stay null.
            if (!string.IsNullOrWhiteSpace(this.ReleaseNumber))
            {
                release = DB.Releases_GetReleaseSlim(applicationId, this.ReleaseNumber);
                if (release == null)
                    throw new VariableFunctionArgumentException("No such release: " + this.ReleaseNumber, nameof(ReleaseNumber));
            }
            else
            {
                if (bmContext.ReleaseId.HasValue)
                {
                    release = DB.Releases_GetReleaseSlimById(bmContext.ReleaseId);
                }
            }

            Builds_Extended build;
            if (!string.IsNullOrWhiteSpace(this.BuildNumber))
            {
                // A build number is only meaningful within a release, so an explicit build number
                // with no explicit or contextual release is rejected before any build lookup.
                if (release == null)
                    throw new VariableFunctionArgumentException("A release number is required to find build: " + this.BuildNumber, nameof(BuildNumber));

                build = DB.Builds_GetBuild(applicationId, release.Release_Number, this.BuildNumber);
                if (build == null)
                    throw new VariableFunctionArgumentException($"No such build: {release.Release_Number} (Build {this.BuildNumber})", nameof(BuildNumber));
            }
            else
            {
                // Without a build number, the function works only while running inside a build.
                if (!bmContext.BuildId.HasValue)
                    throw new VariableFunctionArgumentException("A build number must be specified if not running inside of a build.", nameof(BuildNumber));

                build = DB.Builds_GetBuildById(bmContext.BuildId);
            }

            // This is reached when the context's build id no longer finds a build record.
            if (build == null)
                return string.Empty;

            return EvaluateScalar(build);
        }
    }
}
