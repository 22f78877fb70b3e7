// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Serialization;

namespace Privobex.Extensibility.RepositoryMonitors;

/// <summary>The commit a repository monitor last saw on a branch (persisted by the product).</summary>
public class RepositoryCommit
{
    [Persistent]
    public string Hash { get; set; }
    [Persistent]
    public string Message { get; set; }
    [Persistent]
    public string Author { get; set; }
    [Persistent]
    public DateTime? Date { get; set; }

    /// <summary>"abc1234: first line of the message", as much of it as is known.</summary>
    public virtual string GetFriendlyDescription()
    {
        var shortHash = string.IsNullOrEmpty(this.Hash) ? null : this.Hash.Length > 7 ? this.Hash.Substring(0, 7) : this.Hash;
        var firstLine = this.Message?.Split('\n')[0].Trim();
        if (shortHash == null)
            return firstLine ?? string.Empty;
        return string.IsNullOrEmpty(firstLine) ? shortHash : shortHash + ": " + firstLine;
    }

    public override string ToString() => this.GetFriendlyDescription();
}
