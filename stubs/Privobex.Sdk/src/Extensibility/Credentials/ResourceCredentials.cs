// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// The older credentials form, which held both a resource and its secrets. It converts to the newer
/// <see cref="SecureCredentials"/> and <see cref="SecureResource"/>.
/// </summary>
public abstract class ResourceCredentials
{
    protected ResourceCredentials()
    {
    }

    public abstract RichDescription GetDescription();

    /// <summary>
    /// The stored credentials named <paramref name="name"/> of the legacy type <paramref name="typeName"/> (any type when
    /// null). With <paramref name="inherit"/>, credentials of the application and environment are tried first, then the
    /// global ones; without it, the scope must match exactly. Null when there are none.
    /// </summary>
    public static ResourceCredentials TryCreate(string typeName, string name, int? environmentId = null, int? applicationId = null, bool inherit = true)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        var info = SDK.GetCredentials()
            .Where(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
            .Where(c => typeName == null || c.LegacyTypeName == null || string.Equals(c.LegacyTypeName, typeName, StringComparison.OrdinalIgnoreCase))
            .Where(c => inherit
                ? (c.ApplicationId == null || c.ApplicationId == applicationId) && (c.EnvironmentId == null || c.EnvironmentId == environmentId)
                : c.ApplicationId == applicationId && c.EnvironmentId == environmentId)
            .OrderBy(c => (c.ApplicationId != null ? 0 : 2) + (c.EnvironmentId != null ? 0 : 1))
            .FirstOrDefault();
        if (info == null || string.IsNullOrEmpty(info.ConfigurationXml))
            return null;
        return Persistence.DeserializeFromPersistedObjectXml(info.ConfigurationXml, true) as ResourceCredentials;
    }
    public static ResourceCredentials Create(string typeName, string name, int? environmentId = null, int? applicationId = null, bool inherit = true)
        => TryCreate(typeName, name, environmentId, applicationId, inherit) ?? throw new InvalidOperationException("Credentials \"" + name + "\" were not found.");

    /// <summary>The global credentials named <paramref name="name"/> as <typeparamref name="T"/> (converted from the older form when needed); null when there are none.</summary>
    public static T TryCreate<T>(string name) where T : class
    {
        if (string.IsNullOrEmpty(name))
            return null;
        var info = SDK.GetCredentials().FirstOrDefault(c => c.ApplicationId == null && c.EnvironmentId == null && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        if (info == null || string.IsNullOrEmpty(info.ConfigurationXml))
            return null;
        return Persistence.DeserializeFromPersistedObjectXml(info.ConfigurationXml, true) switch
        {
            T t => t,
            ResourceCredentials r when typeof(SecureCredentials).IsAssignableFrom(typeof(T)) => r.ToSecureCredentials() as T,
            ResourceCredentials r when typeof(SecureResource).IsAssignableFrom(typeof(T)) => r.ToSecureResource() as T,
            _ => null
        };
    }
    public static T Create<T>(string name) where T : class => TryCreate<T>(name) ?? throw new InvalidOperationException("Credentials \"" + name + "\" were not found.");

    /// <summary>The credentials part; by default none.</summary>
    public virtual SecureCredentials ToSecureCredentials() => null;
    /// <summary>The resource part; by default none.</summary>
    public virtual SecureResource ToSecureResource() => null;
}
