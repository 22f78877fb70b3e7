// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.Git;

/// <summary>A git repository reached by URL.</summary>
[DisplayName("Git Repository")]
public class GitRepository : SecureResource
{
    [Persistent]
    [DisplayName("Remote repository URL")]
    public string RemoteRepositoryUrl { get; set; }
    /// <summary>Whether the product keeps a local clone to read from.</summary>
    [Persistent]
    public bool SyncLocal { get; set; }

    public virtual string GetRemoteUrl() => this.RemoteRepositoryUrl;

    public override RichDescription GetDescription() => new RichDescription(this.RemoteRepositoryUrl ?? "(no URL)");
}
