// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>What a build is created or updated with.</summary>
public sealed class CreateOrUpdateBuildOptions
{
    public string Project { get; set; }
    public string Version { get; set; }
    public string Url { get; set; }
    public string Stage { get; set; }
    public bool? Active { get; set; }
}
