// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.CIServers;

/// <summary>A CI server kind (its name, the project type it uses, how a successful build reports); one instance per type.</summary>
public abstract class CIService
{
    protected CIService()
    {
    }

    public abstract string ServiceName { get; }
    public abstract Type ProjectType { get; }
    public virtual Type CredentialType => null;
    public virtual string BuildStatusSuccessValue => "Success";
    public virtual string VariablesDisplayName => "Variables";
    public virtual string DisplayName => this.ServiceName;
}
