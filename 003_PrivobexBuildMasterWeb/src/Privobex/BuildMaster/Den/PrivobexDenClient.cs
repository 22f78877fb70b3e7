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
    }
}
