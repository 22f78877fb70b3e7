/*
 * Downloads the chosen extensions from the update feed into the extensions folder, then flags and
 * requests a restart of the service and the website. A caller stores an instance in the static
 * Current and runs UpdateAsync in the background. Meanwhile a status page reads LatestMessage,
 * Error and Done, which Log keeps current as each step reports progress. Every log call also
 * raises MessageLogged and forwards the message to the shared Logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;
using Privobex.Diagnostics;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    internal sealed class ExtensionUpdater : ILogger
    {
        /// <summary>
        /// Shared across requests, this holds the instance started most recently, or null before
        /// any install begins.
        /// </summary>
        public static ExtensionUpdater Current;

        private static readonly OtterDenProduct OtterDenProduct;
        private string[] extensionNames;

        private static string OtterDenUrl => Privobex.BuildMaster.BuildMasterConfig.Extensions.UpdateFeedUrl;
        private static string ExtensionsPath => Privobex.BuildMaster.BuildMasterConfig.Extensions.ExtensionsPath;

        private static void RestartService()
        {
            Privobex.BuildMaster.Web.WebApplication.ServiceUtil.Restart();
        }

        public ExtensionUpdater(IEnumerable<string> extensionNames)
        {
            // Copied to an array so later filtering does not re-enumerate the caller's sequence.
            this.extensionNames = extensionNames.ToArray();
        }

        public event EventHandler<LogMessageEventArgs> MessageLogged;
        public string LatestMessage { get; private set; }
        public bool Done { get; private set; }
        public bool Error { get; private set; }

        public void Log(MessageLevel logLevel, string message)
        {
            // Messages at Information level or above become the status text. Lower-level messages
            // are still logged but leave LatestMessage unchanged.
            if (logLevel >= MessageLevel.Information)
                this.LatestMessage = message;
            // Error stays true once set, since nothing in this class clears it.
            if (logLevel >= MessageLevel.Error)
                this.Error = true;

            var log = new LogMessageEventArgs(logLevel, message, "ExtensionUpdater");
            this.MessageLogged?.Invoke(this, log);
            Logger.Log(log);
        }
        private static void SetRestartRequiredIndicatorForBuildMaster()
        {
            Privobex.BuildMaster.BuildMasterConfig.Service.RestartRequested = true;
            Privobex.BuildMaster.BuildMasterConfig.Web.RestartRequested = true;
        }
        public async System.Threading.Tasks.Task UpdateAsync()
        {
            try
            {
                var otterDen = new OtterDenClient(OtterDenUrl, OtterDenProduct, typeof(ExtensionUpdater).Assembly.GetName().Version);
                this.LogDebug($"Getting extension metadata from {otterDen.Url}...");

                var allExtensions = await otterDen.GetExtensionsAsync().ConfigureAwait(false);
                // Requested names are compared ignoring case, and feed entries not in the
                // requested list are skipped silently.
                var extensions = allExtensions.Where(e => this.extensionNames.Contains(e.Name, StringComparer.OrdinalIgnoreCase));

                var targetDirectory = ExtensionsPath;
                this.LogDebug($"Starting download to {targetDirectory}...");

                foreach (var extension in extensions)
                {
                    this.LogInformation($"Downloading {extension.Name}...");
                    await otterDen.DownloadFileAsync(extension, targetDirectory).ConfigureAwait(false);
                    this.LogDebug(extension.Name + " downloaded.");
                }

                // The flags are set before the restart attempt, so they remain set even if
                // RestartService throws.
                SetRestartRequiredIndicatorForBuildMaster();

                this.LogInformation("Restarting service...");
                await System.Threading.Tasks.Task.Delay(1000).ConfigureAwait(false);
                try
                {
                    // A failed service restart only logs a warning, and the method goes on to
                    // restart the website.
                    RestartService();
                }
                catch (Exception ex)
                {
                    this.LogWarning("Service could not be restarted in a timely manner; you may need to restart the service manually to use the updated extensions. The error is: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Any earlier failure, such as an unreachable feed, sets Error through Log. It
                // then marks the run done and returns before the website restart.
                this.LogError("Unhandled exception: " + ex.ToString());
                this.Done = true;
                return;
            }

            this.LogInformation("Restarting website...");
            await System.Threading.Tasks.Task.Delay(2000).ConfigureAwait(false);
            HostingEnvironment.InitiateShutdown();
        }
    }
}
