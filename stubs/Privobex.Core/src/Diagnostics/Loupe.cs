// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>
/// Usage metrics the program records when the customer experience programme is on
/// (Diagnostics.CeipEnabled). Enabled after <see cref="Enable"/>; the metrics go to the trace
/// listeners of this process (nothing leaves the machine).
/// </summary>
public static class Loupe
{
    public static bool Enabled { get; private set; }
    public static string ApplicationName { get; private set; }
    public static string ApplicationDescription { get; private set; }
    public static Version ApplicationVersion { get; private set; }

    public static void Enable(string applicationName, string applicationDescription, Version version)
    {
        ApplicationName = applicationName;
        ApplicationDescription = applicationDescription;
        ApplicationVersion = version;
        Enabled = true;
    }
}
