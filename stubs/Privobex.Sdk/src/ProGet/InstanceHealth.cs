// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>What the server reports of itself.</summary>
public sealed class InstanceHealth
{
    public string ApplicationName { get; set; }
    public string VersionNumber { get; set; }
    public string ServiceStatus { get; set; }
}
