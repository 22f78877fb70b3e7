// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Credentials stored by the product (user name and password, token, key, ...). An instance is the stored
/// configuration deserialized; <see cref="TryCreate"/> finds one by name through the product's store.
/// </summary>
public abstract class SecureCredentials
{
    protected SecureCredentials()
    {
    }

    public abstract RichDescription GetDescription();

    /// <summary>
    /// The credentials named <paramref name="name"/> in the scope (application, then environment, then global
    /// as the product resolves them); null when there are none.
    /// </summary>
    public static SecureCredentials TryCreate(string name, ICredentialResolutionContext context)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        var info = PrivobexSdkConfig.Current.GetCredentials(context ?? CredentialResolutionContext.None, name);
        return info == null ? null : FromInfo(info);
    }
    /// <summary>As <see cref="TryCreate(string, ICredentialResolutionContext)"/>, in the application and environment an operation runs in.</summary>
    public static SecureCredentials TryCreate(string name, Operations.IOperationExecutionContext context)
        => TryCreate(name, context == null ? null : new CredentialResolutionContext(context.ProjectId, context.EnvironmentId));
    public static SecureCredentials Create(string name, ICredentialResolutionContext context)
        => TryCreate(name, context) ?? throw new InvalidOperationException("Credentials \"" + name + "\" were not found.");

    internal static SecureCredentials FromInfo(SDK.CredentialsInfo info)
    {
        if (string.IsNullOrEmpty(info.ConfigurationXml))
            return null;
        return Persistence.DeserializeFromPersistedObjectXml(info.ConfigurationXml, true) switch
        {
            SecureCredentials c => c,
            ResourceCredentials r => r.ToSecureCredentials(),
            _ => null
        };
    }
}
