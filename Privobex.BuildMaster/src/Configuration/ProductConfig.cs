/*
 * Works out BuildMaster's base working directory and reads connection, web server and encryption
 * settings from a shared per-product configuration file under the common application data folder.
 * Every source is read lazily on first use and then cached for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Privobex.Configuration;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Configuration
{
    public sealed class CoreConfig
    {
        /// <summary>
        /// PublicationOnly lets racing threads each run the read, but all of them see the first
        /// published value.
        /// </summary>
        private static readonly Lazy<string> getBaseWorkingDirectory = new Lazy<string>(
            () => ConfigurationManager.AppSettings["Core.BaseWorkingDirectory"],
            LazyThreadSafetyMode.PublicationOnly);
        private static readonly Lazy<bool> getIsWebApp = new Lazy<bool>(DetermineIfWebApp, LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Web hosts try WebTempPath and other hosts try ServiceTempPath first; the
        /// Core.BaseWorkingDirectory app setting is the second candidate passed to
        /// AH.CoalesceString.
        /// </summary>
        public static string BaseWorkingDirectory => AH.CoalesceString(IsWebApp ? BuildMasterConfig.System.WebTempPath : BuildMasterConfig.System.ServiceTempPath, getBaseWorkingDirectory.Value);
        public static string DbConnectionString => SharedConfig.ConnectionString;

        private static bool IsWebApp => getIsWebApp.Value;

        /// <summary>
        /// True exactly when the AppDomain's configuration file is named web.config, ignoring case;
        /// for example, Web.Config counts and MyService.exe.config does not.
        /// </summary>
        private static bool DetermineIfWebApp()
        {
            return string.Equals(
                Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile),
                "web.config",
                StringComparison.OrdinalIgnoreCase
            );
        }
    }

    public static class SharedConfig
    {
        private const string CurrentProduct = "BuildMaster";
        /// <summary>
        /// The default Lazy mode runs LoadConfigFile once and caches a null result too, so the
        /// properties then return null (or false for WebServerEnabled) for good.
        /// </summary>
        private static readonly Lazy<PrivobexProductConfigurationFile> configFile = new Lazy<PrivobexProductConfigurationFile>(LoadConfigFile);

        public static string ConnectionString => SharedConfig.Current?.ConnectionString;
        public static bool WebServerEnabled => SharedConfig.Current?.WebServerEnabled ?? false;
        public static IReadOnlyList<string> WebServerUrls => SharedConfig.Current?.WebServerUrls;
        public static System.Security.SecureString EncryptionKey => Current?.EncryptionKey;

        private static PrivobexProductConfigurationFile Current => configFile.Value;

        private static PrivobexProductConfigurationFile LoadConfigFile()
        {
            Logger.Debug("Attempting to use shared configuration for " + CurrentProduct + ".");
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Privobex\SharedConfig\" + CurrentProduct + ".config"
            );

            var file = PrivobexProductConfigurationFile.Load(path);
            if (file == null)
            {
                Logger.Debug("Shared configuration file not found at " + path + ".");
            }
            else
            {
                Logger.Debug("Shared configuration file loaded from " + path + ".");
            }

            return file;
        }
    }
}
