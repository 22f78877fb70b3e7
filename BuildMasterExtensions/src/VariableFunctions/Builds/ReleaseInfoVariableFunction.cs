/*
 * Base for script functions that report one value about a release. It resolves the application
 * from the appName argument or the context, then the release from the release argument or the
 * context's release. It hands the release it finds to the abstract EvaluateScalar overload that
 * each subclass implements.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    public abstract class ReleaseInfoVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        public string ApplicationName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            int? appId;
            if (string.IsNullOrWhiteSpace(this.ApplicationName))
                appId = bmContext.ApplicationId;
            else
                appId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
            if (appId == null)
                throw new VariableFunctionArgumentException("No such application: " + this.ApplicationName, nameof(this.ApplicationName));

            // An explicit release number must exist in the resolved application, or an argument
            // error is thrown. When none is given, the context's release is used if there is one.
            Releases_Slim release = null;

            if (!string.IsNullOrWhiteSpace(this.ReleaseNumber))
            {
                release = DB.Releases_GetReleaseSlim(appId, this.ReleaseNumber) ?? throw new VariableFunctionArgumentException("No such release: " + this.ReleaseNumber, nameof(this.ReleaseNumber));
            }
            else if (bmContext.ReleaseId != null)
            {
                release = DB.Releases_GetReleaseSlimById(bmContext.ReleaseId);
            }

            // When no release can be resolved the result is an empty string, so this method never
            // passes a null release to the subclass.
            if (release == null)
                return string.Empty;
            
            return this.EvaluateScalar(release);
        }

        protected abstract object EvaluateScalar(Releases_Slim release);
    }
}
