/*
 * Finds the number of the most recent deployed release that comes before a given release in
 * sequence. The release number and application come from the parameters when given, and otherwise
 * from the BuildMaster context. A missing release number, application or release at any step gives
 * an empty string rather than an error.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Release
{
    [ScriptAlias("PreviousReleaseNumber")]
    [Description("release number of the last deployed release, relative to the specified or current release")]
    [Tag("releases")]
    public sealed class PreviousReleaseNumberVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        public string ReleaseNumber { get; set; }

        [VariableFunctionParameter(1, Optional = true)]
        public string ApplicationName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            if (context is not IBuildMasterContext bmContext)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            // The context release is looked up even when ReleaseNumber is set, because both
            // arguments are evaluated before CoalesceString picks the first non-empty one.
            var releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);
            if (string.IsNullOrEmpty(releaseNumber))
                return string.Empty;

            var appId = bmContext.ApplicationId;
            // A non-empty ApplicationName replaces the context application, and a name with no
            // cached match leaves appId null, so the result is empty.
            if (!string.IsNullOrEmpty(this.ApplicationName))
                appId = ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;

            if (appId == null)
                return string.Empty;

            var release = DB.Releases_GetReleaseSlim(appId, releaseNumber);
            if (release == null)
                return string.Empty;

            // Ordering uses Release_Sequence, not the number text. For example, with deployed
            // sequences 3, 5 and 7 and the given release at 7, the release at 5 is chosen. If no
            // earlier deployed release exists, this returns null rather than an empty string.
            return DB.Releases_GetReleasesSlim(appId, "Deployed", null)
                .Where(r => r.Release_Sequence < release.Release_Sequence)
                .OrderByDescending(r => r.Release_Sequence)
                .FirstOrDefault()
                ?.Release_Number;
        }
    }
}
