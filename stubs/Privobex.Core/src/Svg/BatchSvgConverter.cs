// Replacement for the maker's core library: only the members this product calls.
using System.Diagnostics;

namespace Privobex.Svg;

/// <summary>
/// Renders SVG files to PNG with the rsvg-convert program (Debian package librsvg2-bin), which
/// must be on the PATH; without it, or when a file fails, an exception says which.
/// </summary>
public static class BatchSvgConverter
{
    public static void Convert(IEnumerable<FilePair> files)
    {
        if (files == null)
            throw new ArgumentNullException(nameof(files));

        var failures = new List<string>();
        foreach (var file in files)
        {
            var dir = Path.GetDirectoryName(file.TargetFileName);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            var startInfo = new ProcessStartInfo("rsvg-convert")
            {
                Arguments = "--format=png --output=" + Quote(file.TargetFileName) + " " + Quote(file.SourceFileName),
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            try
            {
                using var process = Process.Start(startInfo);
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    failures.Add(file.SourceFileName + ": " + error.Trim());
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new InvalidOperationException("SVG files can't be converted: the rsvg-convert program was not found (" + ex.Message + ").", ex);
            }
        }

        if (failures.Count > 0)
            throw new InvalidOperationException("SVG conversion failed for " + string.Join("; ", failures));
    }

    private static string Quote(string arg) => "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
}
