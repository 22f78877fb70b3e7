// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.SecureResources;

/// <summary>What a secure resource stands for.</summary>
public enum SecureResourceType
{
    General,
    GitRepository,
    DockerRepository,
    IssueTrackerProject,
    CIProject,
    ServiceRepository,
    PackageSource
}
