/*
 * Talks to an extension feed over HTTP. The constructor normalizes the feed address.
 * GetExtensionsAsync reads the feed's version list and reduces it to one installable entry per
 * extension. DownloadFileAsync saves the package of such an entry into a local directory. Both
 * requests are built from Url, send the product version as user agent and use the process's
 * default credentials.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    internal sealed class LegacyDenClient
    {
        public LegacyDenClient(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url;
            url = url.TrimEnd('/');
            this.Url = url;
        }

        public string Url { get; }

        public async Task<ReadOnlyCollection<LegacyDenExtension>> GetExtensionsAsync()
        {
            var req = WebRequest.CreateHttp(this.Url + "/versions?group=buildmaster");
            // Gzip-compressed responses are inflated transparently before the JSON is read.
            req.AutomaticDecompression = DecompressionMethods.GZip;
            req.UserAgent = "BuildMaster/" + SDK.ProductVersion;
            req.UseDefaultCredentials = true;

            // The response body must be a JSON array, otherwise JArray.Load throws; request
            // failures surface from GetResponseAsync as exceptions.
            JArray extensions;
            using (var resp = await req.GetResponseAsync().ConfigureAwait(false))
            using (var stream = resp.GetResponseStream())
            using (var sr = new StreamReader(stream, PrivobexLib.UTF8Encoding))
            using (var reader = new JsonTextReader(sr))
                extensions = JArray.Load(reader);

            // Non-object elements, entries that fail to parse and entries needing a newer product
            // version are dropped. Sorting by descending version before grouping names
            // case-insensitively makes Take(1) keep each name's highest compatible version, and
            // the survivors are then sorted by name. Example: 'Foo' 1.2 and 'foo' 1.5 plus a 'Foo'
            // 2.0 needing a newer product yield only 'foo' 1.5.
            return Array.AsReadOnly(
                extensions.OfType<JObject>()
                    .Select(o => new
                    {
                        O = o,
                        Ext = LegacyDenExtension.TryParse(o)
                    })
                    .Where(a => a.Ext != null && SDK.ProductVersion >= a.Ext.MinimumProductVersion)
                    .OrderByDescending(a => a.Ext.Version)
                    .Select(a => a.Ext)
                    .GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                    .SelectMany(g => g.Take(1), (g, e) => new { G = g, E = e })
                    .OrderBy(a => a.E.Name)
                    .Select(a => a.E)
                    .ToArray()
            );
        }


        public async Task DownloadFileAsync(LegacyDenExtension extension, string targetDirectory)
        {
            if (extension == null)
                throw new ArgumentNullException(nameof(extension));
            if (string.IsNullOrEmpty(targetDirectory))
                throw new ArgumentNullException(nameof(targetDirectory));
            if (!Path.IsPathRooted(targetDirectory))
                throw new ArgumentException("Target directory is not rooted.");

            // The name comes from the feed, so the resolved file's directory must equal the target
            // directory. A name with separators or '..' segments, such as '..\x', resolves
            // elsewhere and throws before anything is written.
            var fileName = Path.Combine(targetDirectory, extension.Name + ".bmx");
            var fullDirectory = Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fileDirectory = (Path.GetDirectoryName(Path.GetFullPath(fileName)) ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(fullDirectory, fileDirectory, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Invalid extension name: " + extension.Name);

            // Name and version are escaped as separate path segments of the download address.
            var req = WebRequest.CreateHttp(this.Url + "/download/buildmaster/" + Uri.EscapeDataString(extension.Name) + "/" + Uri.EscapeDataString(extension.Version.ToString()) + "?contentOnly=zip");
            req.UserAgent = "BuildMaster/" + SDK.ProductVersion;
            // With read buffering off, the body streams into the file instead of being held in
            // memory first.
            req.AllowReadStreamBuffering = false;
            req.UseDefaultCredentials = true;

            using (var response = await req.GetResponseAsync().ConfigureAwait(false))
            using (var responseStream = response.GetResponseStream())
            {
                // The directory is created only after a response arrives, so a failed request
                // creates nothing on disk. FileMode.Create overwrites any earlier copy of the same
                // extension.
                Directory.CreateDirectory(targetDirectory);
                using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
                    await responseStream.CopyToAsync(fileStream).ConfigureAwait(false);

                // The file's modification time becomes the feed's publish time rather than the
                // download time.
                File.SetLastWriteTimeUtc(fileName, extension.Published.UtcDateTime);
            }
        }
    }
}
