/*
 * Looks up the display name of a release, taking the release number and application from the
 * optional parameters or, failing that, from the BuildMaster context. Any other kind of context
 * throws, and a missing number or application gives an empty string.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Release
{
    [ScriptAlias("ReleaseName")]
    [Description("name of the current or specified release")]
    [Tag("releases")]
    public sealed class ReleaseNameVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        public string ReleaseNumber { get; set; }

        [VariableFunctionParameter(1, Optional = true)]
        public string ApplicationName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            if (context is not IBuildMasterContext bmContext)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            var releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);
            if (string.IsNullOrEmpty(releaseNumber))
                return string.Empty;

            var appId = bmContext.ApplicationId;
            // ApplicationName overrides the context application, and a name that matches no cached
            // application leaves appId null.
            if (!string.IsNullOrEmpty(this.ApplicationName))
                appId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;

            if (appId == null)
                return string.Empty;

            // When no release matches, the null-conditional yields null rather than an empty
            // string.
            return DB.Releases_GetReleaseSlim(appId, releaseNumber)?.Release_Name;
        }
    }
}
