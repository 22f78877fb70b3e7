/*
 * Reports, as a string, the version of a configuration file that a release deploys. It is
 * evaluated in a BuildMaster context. The file is located through the base class by name or path,
 * or as the application's only file. The release's recorded version is used when there is one, and
 * otherwise the file's latest version number.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.ConfigurationFiles
{
    [ScriptAlias("ConfigurationFileVersion")]
    [Description("version number used for deployment of the specified configuration file")]
    [Tag("configuration-files")]
    public sealed class ConfigurationFileVersionVariableFunction : ConfigurationFileVariableFunctionBase
    {
        [VariableFunctionParameter(0, Optional = true)]
        [Description("The name of the configuration file")]
        [ScriptAlias("fileName")]
        public string ConfigurationFileName { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        [Description("A specific release number, or defaults to contextual release number.")]
        [ScriptAlias("releaseNum")]
        public string ReleaseNumber { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            string configFileName = this.ConfigurationFileName;
            // Only a null parameter is replaced by the context's release number. An empty string
            // is passed on unchanged.
            string releaseNum = this.ReleaseNumber ?? DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number;

            // A null result covers all of these cases: a context with no application, an unknown
            // name, or no name given when the application does not have exactly one file.
            var configFile = this.TryFindConfigurationFile(bmContext, configFileName, releaseNum);
            if (configFile == null)
                return null;

            // With no release from the parameter or the context, the file's latest version is
            // reported.
            if (releaseNum == null)
                return configFile.LatestVersion_Version_Number.ToString();

            // A release that exists but has no recorded version for this file also falls back to
            // the latest version. For example, a release that uses version 3 yields "3" even when
            // the latest version is 5.
            var version = this.GetConfigurationFileVersionForDeployment(configFile, releaseNum);
            if (version == null)
                return configFile.LatestVersion_Version_Number.ToString();

            return version.ToString();
        }
    }
}
