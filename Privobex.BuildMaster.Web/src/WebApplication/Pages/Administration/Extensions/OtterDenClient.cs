/*
 * Reads the extension list from an extension feed and downloads extension packages into a local
 * directory. The constructor normalizes the feed URL once, and both request methods build their
 * paths from it and send the same product/version user agent. GetExtensionsAsync keeps only the
 * newest compatible version of each extension name. DownloadFileAsync checks that the package file
 * name stays inside the target directory, then streams the zip to disk and stamps it with the
 * publish time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    internal sealed class OtterDenClient
    {
        public OtterDenClient(string url, OtterDenProduct product, Version productVersion)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));
            if (productVersion == null)
                throw new ArgumentNullException(nameof(productVersion));

            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url;

            url = url.TrimEnd('/');

            this.Url = url;
            this.Product = product;
            this.ProductVersion = productVersion;
        }

        public string Url { get; }
        public OtterDenProduct Product { get; }
        public Version ProductVersion { get; }

        public async Task<ReadOnlyCollection<OtterDenExtension>> GetExtensionsAsync()
        {
            var request = WebRequest.CreateHttp(Url + "/versions?group=" + this.Product.ToString());
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.UserAgent = this.Product.ToString() + "/" + this.ProductVersion.ToString();
            request.UseDefaultCredentials = true;
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
            using (var json = new JsonTextReader(reader))
            {
                // Non-object entries and entries that fail to parse are dropped. Entries whose
                // minimum product version is above ProductVersion are also dropped. The rest are
                // sorted newest first, so taking the first of each case-insensitive name group
                // keeps the highest version; for example, A 1.2 and a 1.3 leave only 1.3. The
                // result is then sorted by name.
                JArray allExtensions = JArray.Load(json);
                return Array.AsReadOnly(
                    allExtensions.OfType<JObject>()
                    .Select(o => new { ParsedValue = OtterDenExtension.TryParse(o), Object = o })
                    .Where(t => t.ParsedValue != null && this.ProductVersion >= t.ParsedValue.MinimumProductVersion)
                    .OrderByDescending(t => t.ParsedValue.Version)
                    .Select(t => t.ParsedValue)
                    .GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase).SelectMany(g => g.Take(1)) // distinct on name
                    .OrderBy(e => e.Name)
                    .ToArray()
                );
            }
        }
        public async Task DownloadFileAsync(OtterDenExtension extension, string targetDirectory)
        {
            if (extension == null)
                throw new ArgumentNullException(nameof(extension));
            if (string.IsNullOrEmpty(targetDirectory))
                throw new ArgumentNullException(nameof(targetDirectory));

            if (!Path.IsPathRooted(targetDirectory))
                throw new ArgumentException("Target directory is not rooted.");

            // The file name is validated before any request is sent, so an invalid name fails
            // without network traffic.
            var fileName = GetTargetFileName(targetDirectory, extension.Name + this.GetProductExtension());

            // Name and version are escaped because they come from feed data and are placed in URL
            // path segments.
            var request = WebRequest.CreateHttp($"{this.Url}/download/{this.Product}/{Uri.EscapeDataString(extension.Name)}/{Uri.EscapeDataString(extension.Version.ToString())}?contentOnly=zip");
            request.UserAgent = this.Product.ToString() + "/" + this.ProductVersion.ToString();
            // With read buffering off, the response streams directly to the file rather than being
            // held in memory first.
            request.AllowReadStreamBuffering = false;
            request.UseDefaultCredentials = true;
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var responseStream = response.GetResponseStream())
            {
                // The directory is created only after the server has responded, and
                // FileMode.Create overwrites any earlier download of the same package.
                Directory.CreateDirectory(targetDirectory);
                using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
                {
                    await responseStream.CopyToAsync(fileStream).ConfigureAwait(false);
                }
                // The file's write time is set to the feed's publish time instead of the download
                // time.
                File.SetLastWriteTimeUtc(fileName, extension.Published.UtcDateTime);
            }
        }

        private static string GetTargetFileName(string targetDirectory, string name)
        {
            // A separator is appended so the prefix check cannot match a sibling folder; for
            // example, C:\ext\ does not prefix C:\extras\x.
            var basePath = Path.GetFullPath(targetDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            var fileName = Path.GetFullPath(Path.Combine(basePath, name));
            // This rejects names that resolve outside the base directory, such as ones containing
            // "..", and names that resolve to the directory itself.
            if (!fileName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fileName.Length == basePath.Length)
                throw new InvalidOperationException("Extension name is not a valid file name: " + name);

            return fileName;
        }

        private string GetProductExtension()
        {
            switch (this.Product)
            {
                case OtterDenProduct.BuildMaster:
                    return ".bmx";
                case OtterDenProduct.ProGet:
                    return ".progetx";
                // Otter and any product value not listed above use the .otterx extension.
                default:
                    return ".otterx";
            }
        }
    }
}
