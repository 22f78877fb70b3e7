// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.IssueTrackers;

/// <summary>A version (milestone, fix version) of an issue tracker project.</summary>
public sealed class IssueTrackerVersion
{
    public IssueTrackerVersion(string version, bool closed)
    {
        this.Version = version ?? throw new ArgumentNullException(nameof(version));
        this.IsClosed = closed;
    }

    public string Version { get; }
    public bool IsClosed { get; }

    public override string ToString() => this.Version;
}
