// Replacement for the maker's core library: only the members this product calls.
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Privobex;

/// <summary>
/// Process-wide facts and helpers. Callers that import it as a namespace
/// (<c>using Privobex.PrivobexLib.Util;</c>) use <c>using static</c> instead.
/// </summary>
public static partial class PrivobexLib
{
    /// <summary>UTF-8 without a byte order mark.</summary>
    public static readonly Encoding UTF8Encoding = new UTF8Encoding(false);

    /// <summary>A task that has already completed.</summary>
    public static readonly Task NullTask = Task.FromResult<object>(null);

    public static string ApplicationName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Privobex";

    public static Version ApplicationVersion { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);

    public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

    public static T[] EmptyArray<T>() => Array.Empty<T>();

    /// <summary>Name and version of the operating system, e.g. "Debian GNU/Linux 12 (bookworm)".</summary>
    public static async Task<string> GetFriendlyOSNameAsync()
    {
        if (!IsWindows)
        {
            try
            {
                const string osRelease = "/etc/os-release";
                if (File.Exists(osRelease))
                {
                    string text;
                    using (var reader = new StreamReader(osRelease))
                        text = await reader.ReadToEndAsync().ConfigureAwait(false);
                    foreach (var line in text.Split('\n'))
                    {
                        if (line.StartsWith("PRETTY_NAME=", StringComparison.Ordinal))
                            return line.Substring("PRETTY_NAME=".Length).Trim().Trim('"');
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        return RuntimeInformation.OSDescription;
    }
}
