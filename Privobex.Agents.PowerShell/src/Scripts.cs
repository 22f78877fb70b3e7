/*
 * Loads PowerShell script text from embedded resources when it is first requested and caches it by
 * name, so later reads skip the resource lookup. Every script property calls the same loader,
 * which works out the resource name from the caller.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Privobex.Agents.PowerShell;

/// <summary>
/// Each property returns the embedded .ps1 resource named after the property, e.g. CopyFile loads
/// Privobex.Agents.PowerShell.Scripts.CopyFile.ps1.
/// </summary>
internal static class Scripts
{
    private static readonly ConcurrentDictionary<string, string> scripts = new();

    public static string CreateZip => GetScript();
    public static string ExecuteProcess => GetScript();
    public static string ExtractZip => GetScript();
    public static string FileCopyBatch => GetScript();
    public static string ClearDirectory => GetScript();
    public static string GetFileSystemInfos => GetScript();
    public static string OpenFile => GetScript();
    public static string CopyFile => GetScript();
    public static string DeleteItems => GetScript();
    public static string WriteToStdin => GetScript();
    public static string WriteToStream => GetScript();
    public static string CloseStream => GetScript();
    public static string DisposeProcess => GetScript();
    public static string GetEnvironmentInfo => GetScript();

    /// <summary>
    /// CallerMemberName fills in name with the calling property's name. Adding a script therefore
    /// only needs a property whose name matches its resource file.
    /// </summary>
    private static string GetScript([CallerMemberName] string name = null)
    {
        // Under concurrent first access, GetOrAdd may run this loader more than once, but only one
        // result is stored.
        return scripts.GetOrAdd(name, static n =>
        {
            // The resource is read from the assembly that defines PowerShellFileOperationsExecuter
            // and decoded with PrivobexLib.UTF8Encoding. A missing resource gives a null stream,
            // which the StreamReader constructor rejects with an exception.
            using var reader = new StreamReader(
                typeof(PowerShellFileOperationsExecuter).Assembly.GetManifestResourceStream($"Privobex.Agents.PowerShell.Scripts.{n}.ps1"),
                PrivobexLib.UTF8Encoding
            );

            return reader.ReadToEnd();
        });
    }
}
