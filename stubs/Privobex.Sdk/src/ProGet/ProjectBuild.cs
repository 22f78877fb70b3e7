// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>A build (release) of a project on the package server.</summary>
public sealed class ProjectBuild
{
    public string Project { get; set; }
    public string Version { get; set; }
    public string Url { get; set; }
    public string Stage { get; set; }
    public bool Active { get; set; }
    public List<BuildPackage> Packages { get; set; } = [];
    public List<BuildIssue> Issues { get; set; } = [];
}
