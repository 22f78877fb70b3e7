// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensibility.SecureResources;

/// <summary>
/// A resource stored by the product (git repository, package source, CI project, ...) with the name of the
/// credentials it uses; found by name through the product's store.
/// </summary>
public abstract class SecureResource
{
    protected SecureResource()
    {
    }

    [Persistent]
    public string CredentialName { get; set; }

    public abstract RichDescription GetDescription();

    /// <summary>The credential types this resource can use (a resource that names none takes any).</summary>
    public virtual IReadOnlyCollection<Type> CompatibleCredentials => [typeof(SecureCredentials)];

    /// <summary>The credentials this resource names, resolved in the same scope.</summary>
    public SecureCredentials GetCredentials(ICredentialResolutionContext context) => SecureCredentials.TryCreate(this.CredentialName, context);

    public static SecureResource TryCreate(SecureResourceType type, string name, IResourceResolutionContext context)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        var info = PrivobexSdkConfig.Current.GetSecureResource(context ?? new ResourceResolutionContext(null), name, type);
        if (info == null || string.IsNullOrEmpty(info.ConfigurationXml))
            return null;
        var resource = Persistence.DeserializeFromPersistedObjectXml(info.ConfigurationXml, true) as SecureResource;
        if (resource != null && string.IsNullOrEmpty(resource.CredentialName))
            resource.CredentialName = info.CredentialName;
        return resource;
    }
    public static SecureResource Create(SecureResourceType type, string name, IResourceResolutionContext context)
        => TryCreate(type, name, context) ?? throw new InvalidOperationException("Secure resource \"" + name + "\" was not found.");
    public static SecureResource Create(string name, IResourceResolutionContext context)
    {
        foreach (SecureResourceType type in Enum.GetValues(typeof(SecureResourceType)))
        {
            var resource = TryCreate(type, name, context);
            if (resource != null)
                return resource;
        }
        throw new InvalidOperationException("Secure resource \"" + name + "\" was not found.");
    }
}
