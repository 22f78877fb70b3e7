// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>A feed of a package server.</summary>
public sealed class ProGetFeed
{
    public string Name { get; set; }
    public string FeedType { get; set; }
    public bool Active { get; set; } = true;
}
