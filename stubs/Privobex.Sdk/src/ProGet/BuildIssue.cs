// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>An issue the server raised for a build's package.</summary>
public sealed class BuildIssue
{
    public int Number { get; set; }
    public string Title { get; set; }
    public string PUrl { get; set; }
    public bool Resolved { get; set; }
}
