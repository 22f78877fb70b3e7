/*
 * Serves PNG renderings of site SVG files to clients that do not accept SVG. CanGetHandler selects
 * the handler only for .svg URLs from clients whose Accept header lacks image/svg+xml and whose
 * user agent reports a Trident version below 5. Under one global lock, ProcessRequest converts
 * every SVG under the site root into a PNG cache whenever the requested file's cached copy is
 * missing or stale, then transmits the cached PNG. Freshness is tracked by copying each source's
 * last-write time onto its PNG.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Configuration;
using Privobex.Svg;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    internal sealed class SvgConversionHandler : SimpleHandler
    {
        private static readonly Regex IEVersionRegex = new Regex(@"Trident/(?<1>\d+(\.\d+)?)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);
        private static readonly object Lock = new object();

        public static bool CanGetHandler(GetHandlerParams args)
        {
            if (!args.Url.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                return false;

            string accept = args.Context.Request.Headers["Accept"];
            if (!string.IsNullOrWhiteSpace(accept) && accept.IndexOf("image/svg+xml", StringComparison.OrdinalIgnoreCase) >= 0)
                return false;

            var match = IEVersionRegex.Match(args.Context.Request.UserAgent ?? string.Empty);
            Version version;
            // For example, "Trident/4.0" parses to major 4 and selects the handler, while
            // "Trident/7.0" or a user agent without a Trident token does not.
            return match.Success && Version.TryParse(match.Groups[1].Value, out version) && version.Major < 5;
        }

        protected override void ProcessRequest(HttpContext context)
        {
            // The single static lock serializes all requests, so only one batch conversion writes
            // the cache at a time.
            lock (Lock)
            {
                string sourceFileName = context.Server.MapPath(context.Request.Url.AbsolutePath);
                if (!File.Exists(sourceFileName))
                {
                    context.Response.StatusCode = 404;
                    return;
                }

                context.Response.ContentType = "image/png";

                string sourcePath = context.Server.MapPath("/");
                string targetFileName = GetTargetFileName(sourcePath, sourceFileName);

                string pngRootPath = Path.Combine(CoreConfig.BaseWorkingDirectory, "ImageCache", "svg");
                string localTargetFileName = Path.Combine(pngRootPath, targetFileName);
                DateTime sourceFileLastModified = File.GetLastWriteTimeUtc(sourceFileName);

                // A PNG counts as current only when its write time exactly equals the source's,
                // which the stamping loop below arranges.
                if (!File.Exists(localTargetFileName) || File.GetLastWriteTimeUtc(localTargetFileName) != sourceFileLastModified)
                {
                    Directory.CreateDirectory(pngRootPath);

                    var files = Directory.EnumerateFiles(sourcePath, "*.svg", SearchOption.AllDirectories)
                        .Where(f => f.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                        .Select(f => new FilePair(f, Path.Combine(pngRootPath, GetTargetFileName(sourcePath, f))))
                        .ToList();

                    // Conversion failures are ignored; any file left unconverted is handled by the
                    // loop below.
                    try
                    {
                        BatchSvgConverter.Convert(files);
                    }
                    catch
                    {
                    }

                    foreach (var file in files)
                    {
                        try
                        {
                            // An empty placeholder lets the timestamp be stamped, so a file that
                            // failed to convert is not retried until its source changes, and an
                            // empty body is sent for it.
                            if (!File.Exists(file.TargetFileName))
                                File.WriteAllBytes(file.TargetFileName, new byte[0]);

                            File.SetLastWriteTimeUtc(file.TargetFileName, File.GetLastWriteTimeUtc(file.SourceFileName));
                        }
                        catch
                        {
                        }
                    }
                }

                context.Response.TransmitFile(localTargetFileName);
            }
        }

        private static string GetTargetFileName(string sourcePath, string sourceFileName)
        {
            // Drops the site-root prefix and the four-character ".svg" extension, then flattens
            // separators: with root C:\site\ the file C:\site\images\icons\a.svg becomes
            // images_icons_a.png.
            return sourceFileName.Substring(sourcePath.Length, sourceFileName.Length - sourcePath.Length - 4).TrimStart('\\').Replace('/', '_').Replace('\\', '_') + ".png";
        }
    }
}
