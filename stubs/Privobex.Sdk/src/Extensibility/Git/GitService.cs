// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Git;

/// <summary>A git hosting service (GitHub, GitLab, ...): its name and the repository type it uses; one instance per type.</summary>
public abstract class GitService
{
    protected GitService()
    {
    }

    public abstract string ServiceName { get; }
    public abstract Type RepositoryType { get; }
    public virtual Type CredentialType => null;
    public virtual string DisplayName => this.ServiceName;
}
