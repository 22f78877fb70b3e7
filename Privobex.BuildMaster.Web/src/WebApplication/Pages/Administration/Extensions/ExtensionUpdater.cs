/*
 * Downloads packages for a chosen set of extensions from the configured update feed, then restarts
 * the service and the website while recording progress. The static Current holds the instance that
 * InstallExtensionsStatusPage polls. Log keeps LatestMessage and Error up to date as messages
 * arrive, and Done is set when UpdateAsync gives up on an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Hosting;
using Privobex.BuildMaster.Den;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.Web;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
	internal sealed class ExtensionUpdater : ILogSink
	{
		public static ExtensionUpdater Current;
		private string[] extensionNames;

		private static string OtterDenUrl => BuildMasterConfig.Extensions.UpdateFeedUrl;
		private static string ExtensionsPath => BuildMasterConfig.Extensions.ExtensionsPath;

		public ExtensionUpdater(IEnumerable<string> extensionNames)
		{
			// ToArray copies the names, so later changes to the caller's sequence do not change
			// which extensions are downloaded.
			this.extensionNames = extensionNames.ToArray();
		}

		public string LatestMessage { get; private set; }
		public bool Done { get; private set; }
		public bool Error { get; private set; }

		public async Task UpdateAsync()
		{
			try
			{
				var client = new PrivobexDenClient(OtterDenUrl);

				LogSink.LogDebug(this, "Getting extension metadata from " + client.Url + "...");
				IEnumerable<PrivobexDenExtension> allPackages = await client.GetExtensionsAsync(false);
				// Names match case-insensitively. Requested names missing from the feed are
				// skipped without a message.
				var updateDetails = allPackages.Where(e => this.extensionNames.Contains(e.Name, StringComparer.OrdinalIgnoreCase));

				string targetDirectory = ExtensionsPath;
				LogSink.LogDebug(this, "Starting download to " + targetDirectory + "...");

				// A missing directory throws here, before any download, and is handled by the
				// outer catch.
				if (!DirectoryEx.Exists(targetDirectory))
				{
					throw new DirectoryNotFoundException("Extensions path not configured; visit the Advanced Settings page to set one.");
				}

				foreach (var packageDef in updateDetails)
				{
					LogSink.LogInformation(this, "Downloading " + packageDef.Name + "...");

					await client.DownloadFileAsync(packageDef, targetDirectory);

					LogSink.LogDebug(this, packageDef.Name + " downloaded.");
				}

				BuildMasterConfig.Service.RestartRequested = true;
				BuildMasterConfig.Web.RestartRequested = true;

				LogSink.LogInformation(this, "Restarting service...");
				await Task.Delay(1000);

				// A failed service restart is logged only as a warning; execution continues to the
				// website shutdown.
				try
				{
					RestartService();
				}
				catch (Exception ex)
				{
					LogSink.LogWarning(this, "Service could not be restarted in a timely manner; you may need to restart the service manually to use the updated extensions. The error is: " + ex.Message);
				}
			}
			catch (Exception ex)
			{
				// Any other failure is logged, sets Done and returns before the website shutdown.
				// Such failures include a feed error, a missing directory or a failed download.
				LogSink.LogError(this, "Unhandled exception: " + ex);
				this.Done = true;
				return;
			}

			LogSink.LogInformation(this, "Restarting website...");

			await Task.Delay(2000);

			HostingEnvironment.InitiateShutdown();
		}

		private static void RestartService()
		{
			ServiceUtil.RestartService();
		}

		public void Log(IMessage message)
		{
			// Information and higher replace LatestMessage, and Error and higher also set Error.
			// Every message is forwarded to Logger regardless of level.
			if (message.Level >= MessageLevel.Information)
			{
				LatestMessage = message.Message;
			}

			if (message.Level >= MessageLevel.Error)
			{
				Error = true;
			}

			Logger.Log(message);
		}
	}
}
