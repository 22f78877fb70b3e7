// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensions.SecureResources;

/// <summary>A container image repository: registry host and repository path.</summary>
[DisplayName("Docker Repository")]
[ScriptAlias("DockerRepository")]
public class DockerRepository : SecureResource
{
    [Persistent]
    [DisplayName("Registry")]
    public string RegistryLocation { get; set; }
    [Persistent]
    [DisplayName("Repository")]
    public string Repository { get; set; }

    /// <summary>"registry/repository" as docker names it; the repository alone without a registry.</summary>
    public virtual string GetRepository(ICredentialResolutionContext context)
    {
        if (string.IsNullOrEmpty(this.RegistryLocation))
            return this.Repository;
        return this.RegistryLocation.TrimEnd('/') + "/" + this.Repository?.TrimStart('/');
    }

    public override RichDescription GetDescription() => new RichDescription(this.GetRepository(null) ?? "(not configured)");
}
