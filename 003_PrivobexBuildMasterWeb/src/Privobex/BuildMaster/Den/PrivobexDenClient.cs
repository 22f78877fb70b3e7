using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Den
{
    /// <summary>Client for the extension gallery at the configured feed URL (Extensions.UpdateFeedUrl).</summary>
    internal sealed class PrivobexDenClient
    {
        public PrivobexDenClient(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));

            // A bare host is taken as http; a trailing slash is trimmed so paths can be appended.
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url;

            this.Url = url.TrimEnd('/');
        }

        public string Url { get; }

        /// <summary>The latest version of each extension the gallery lists, by name.</summary>
        /// <param name="includePrerelease">Whether versions marked prerelease are listed too.</param>
        public async Task<ReadOnlyCollection<PrivobexDenExtension>> GetExtensionsAsync(bool includePrerelease)
        {
            var request = WebRequest.CreateHttp(this.Url + "/extensions" + (includePrerelease ? "?prerelease=true" : string.Empty));
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.UserAgent = "BuildMaster/" + typeof(PrivobexDenClient).Assembly.GetName().Version;
            request.UseDefaultCredentials = true;
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(response.GetResponseStream(), PrivobexLib.UTF8Encoding))
            using (var json = new JsonTextReader(reader))
            {
                return Array.AsReadOnly(
                    JArray.Load(json).OfType<JObject>()
                    .Select(PrivobexDenExtension.TryParse)
                    .Where(e => e != null)
                    .OrderByDescending(e => e.Version)
                    .GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.First())
                    .OrderBy(e => e.Name)
                    .ToArray()
                );
            }
        }

        /// <summary>Downloads the extension's package in the listed version into the directory, as "name.upack".</summary>
        public async Task DownloadFileAsync(PrivobexDenExtension extension, string targetDirectory)
        {
            if (extension == null)
                throw new ArgumentNullException(nameof(extension));
            if (string.IsNullOrEmpty(targetDirectory))
                throw new ArgumentNullException(nameof(targetDirectory));

            // a name with path separators or ".." would write outside the directory
            var name = extension.Name + ".upack";
            if (Path.GetFileName(name) != name || name.StartsWith(".", StringComparison.Ordinal))
                throw new InvalidOperationException("Extension name is not a valid file name: " + extension.Name);

            var request = WebRequest.CreateHttp($"{this.Url}/download/{Uri.EscapeDataString(extension.Name)}/{Uri.EscapeDataString(extension.Version.ToString())}");
            request.UserAgent = "BuildMaster/" + typeof(PrivobexDenClient).Assembly.GetName().Version;
            request.UseDefaultCredentials = true;
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var responseStream = response.GetResponseStream())
            {
                Directory.CreateDirectory(targetDirectory);
                using (var fileStream = new FileStream(Path.Combine(targetDirectory, name), FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous))
                    await responseStream.CopyToAsync(fileStream).ConfigureAwait(false);
            }
        }
    }
}
