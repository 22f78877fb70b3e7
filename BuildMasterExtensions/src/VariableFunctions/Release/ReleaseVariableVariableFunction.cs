/*
 * Reads the value of a named variable defined on a release. Unlike its siblings, it needs no
 * BuildMaster context when both ApplicationName and ReleaseNumber are supplied. It throws argument
 * exceptions instead of returning empty values when the application, release or variable cannot be
 * found. The value comes back as a RuntimeValue through the general VariableFunction base, not the
 * scalar one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Variables;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Release
{
    [ScriptAlias("ReleaseVariable")]
    [Description("Gets the value of a variable defined on a release.")]
    [Tag("releases")]
    [Tag("variables")]
    public sealed class ReleaseVariableVariableFunction : VariableFunction
    {
        [VariableFunctionParameter(0)]
        public string VariableName { get; set; }

        [VariableFunctionParameter(1, Optional = true)]
        public string ReleaseNumber { get; set; }

        [VariableFunctionParameter(2, Optional = true)]
        public string ApplicationName { get; set; }

        public override RuntimeValue Evaluate(IVariableFunctionContext context)
        {
            // A soft cast: a context of another kind becomes null, so only the fallbacks that
            // depend on it are lost.
            var bmContext = context as IBuildMasterContext;

            var appId = string.IsNullOrEmpty(this.ApplicationName)
                ? bmContext?.ApplicationId
                : ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
            // With an empty ApplicationName and no context application, the message ends with an
            // empty name.
            if (appId == null)
                throw new VariableFunctionArgumentException("No such application: " + this.ApplicationName, "ApplicationName");

            var releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext?.ReleaseId)?.Release_Number);
            if (string.IsNullOrEmpty(releaseNumber))
                throw new VariableFunctionArgumentMissingException(nameof(ReleaseNumber));

            var release = DB.Releases_GetReleaseSlim(appId, releaseNumber);
            if (release == null)
                throw new VariableFunctionArgumentException("No such release: " + releaseNumber, nameof(ReleaseNumber));

            // Names compare case-insensitively; among variables whose names differ only in case,
            // the first one returned wins.
            var variable = DB.Variables_GetReleaseVariables(release.Release_Id)
                .FirstOrDefault(v => string.Equals(this.VariableName, v.Variable_Name, StringComparison.OrdinalIgnoreCase));
            if (variable == null)
                throw new VariableFunctionArgumentException("No such variable: " + this.VariableName, nameof(VariableName));

            return new BuildMasterVariable(variable).Value;
        }
    }
}
