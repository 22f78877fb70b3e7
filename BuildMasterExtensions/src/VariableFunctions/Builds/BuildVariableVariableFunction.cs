/*
 * Looks up the value of a named variable stored on a build. The application, release and build are
 * each taken from the arguments when given, and otherwise from the BuildMaster context. The build
 * is then fetched by application, release and build number, and its variables are searched
 * case-insensitively by name. Each failed step raises a variable-function argument exception that
 * names the argument at fault.
 */
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Variables;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("BuildVariable")]
    [ScriptAlias("PackageVariable", Obsolete = true)]
    [Description("Gets the value of a variable defined on a build.")]
    [Tag("builds")]
    [Tag("variables")]
    public sealed class BuildVariableVariableFunction : VariableFunction
    {
        [VariableFunctionParameter(0)]
        public string VariableName { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        public string BuildNumber { get; set; }
        [VariableFunctionParameter(2, Optional = true)]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(3, Optional = true)]
        public string ApplicationName { get; set; }

        public override RuntimeValue Evaluate(IVariableFunctionContext context)
        {
            // A context of another type is not rejected here; bmContext stays null, and every
            // value must then come from the arguments.
            var bmContext = context as IBuildMasterContext;

            var appId = (string.IsNullOrEmpty(this.ApplicationName)) ? bmContext?.ApplicationId : ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id;
            
            // With no appName and no context application, the message ends right after the colon
            // because ApplicationName is empty.
            if (appId == null)
                throw new VariableFunctionArgumentException($"No such application: {this.ApplicationName}", nameof(this.ApplicationName));

            var releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext?.ReleaseId)?.Release_Number);
            var buildNumber = AH.CoalesceString(this.BuildNumber, DB.Builds_GetBuildById(bmContext?.BuildId)?.Build_Number);
           
            // A build number is required from one of the two sources, but an empty release number
            // is not checked and goes on to the query.
            if (string.IsNullOrEmpty(buildNumber))
                throw new VariableFunctionArgumentMissingException(nameof(this.BuildNumber));           

            var build = DB.Builds_GetBuild(appId, AH.NullIf(releaseNumber, string.Empty), buildNumber);
            if (build == null)
                throw new VariableFunctionArgumentException($"No such build: {releaseNumber} (Build {buildNumber})", nameof(this.BuildNumber));

            // When several variables match the name, the first one returned is used.
            var variable = DB.Variables_GetBuildVariables(build.Build_Id).FirstOrDefault(v => string.Equals(this.VariableName, v.Variable_Name, StringComparison.OrdinalIgnoreCase));
            if (variable == null)
                throw new VariableFunctionArgumentException($"No such variable: {this.VariableName}", nameof(this.VariableName));

            return new BuildMasterVariable(variable).Value; 
        }
    }
}
