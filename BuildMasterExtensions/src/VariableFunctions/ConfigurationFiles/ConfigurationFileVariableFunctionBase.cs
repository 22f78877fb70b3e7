/*
 * Provides a shared base for script functions about configuration files. It finds one
 * configuration file of the context's application by name or path, then reads which version of
 * that file a given release uses. Both helpers return null when nothing matches, and the caller
 * decides the fallback.
 */
using System;
using System.Linq;
using Privobex.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.ConfigurationFiles
{
    public abstract class ConfigurationFileVariableFunctionBase : ScalarVariableFunction
    {
        /// <summary>
        /// The internal constructor means only this assembly can derive from the base.
        /// </summary>
        internal ConfigurationFileVariableFunctionBase()
        {
        }

        protected ConfigurationFiles_Extended TryFindConfigurationFile(IBuildMasterContext context, string configurationFileName, string releaseNumber)
        {
            if (!context.ApplicationId.HasValue)
                return null;

            var allConfigFiles = DB.ConfigurationFiles_GetConfigurationFiles(context.ApplicationId).ConfigurationFiles_Extended;

            // With no name given, the lookup succeeds only if the application has exactly one
            // configuration file. Take(2) is enough to tell zero, one and many apart without
            // reading the rest.
            if (string.IsNullOrEmpty(configurationFileName))
            {
                var filesToDeploy = allConfigFiles.Take(2).ToList();
                if (filesToDeploy.Count != 1)
                    return null;

                configurationFileName = filesToDeploy[0].ConfigurationFile_Name;
            }

            // The name is matched case-insensitively against both the file's name and its path. A
            // match on name ranks before a match on path only, so if file A is named "web.config"
            // and file B has path "web.config", A is returned.
            var configFile =
                (from cf in allConfigFiles
                 let matchesName = string.Equals(cf.ConfigurationFile_Name, configurationFileName, StringComparison.OrdinalIgnoreCase)
                 let matchesPath = string.Equals(cf.FilePath_Text, configurationFileName, StringComparison.OrdinalIgnoreCase)
                 where matchesName || matchesPath
                 orderby matchesName descending, matchesPath descending
                 select cf).FirstOrDefault();

            return configFile;
        }

        /// <summary>
        /// This yields null when the release's list of configuration files has no entry for this
        /// file, because the cast to int? makes FirstOrDefault return null instead of 0.
        /// </summary>
        protected int? GetConfigurationFileVersionForDeployment(ConfigurationFiles_Extended configFile, string releaseNumber)
        {
            return DB.Releases_GetRelease(configFile.Application_Id, releaseNumber)
                .ReleaseConfigurationFiles
                .Where(f => f.ConfigurationFile_Id == configFile.ConfigurationFile_Id)
                .Select(f => (int?)f.Version_Number)
                .FirstOrDefault();
        }
    }
}
