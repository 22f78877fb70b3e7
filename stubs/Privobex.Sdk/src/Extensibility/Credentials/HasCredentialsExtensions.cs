// Replacement for the maker's SDK library: only the members this product calls.
using System.Reflection;
using System.Security;

namespace Privobex.Extensibility.Credentials;

/// <summary>What a component configured with a credential name does with those credentials.</summary>
public static class HasCredentialsExtensions
{
    /// <summary>
    /// Copies each value of the named credentials (global scope) into the component's public property of the same
    /// name that is still empty: a SecureString goes into a string property as its text. No name, or no such
    /// credentials, leaves the component as it is.
    /// </summary>
    public static void SetValues(this IHasCredentials component)
    {
        if (component == null)
            throw new ArgumentNullException(nameof(component));
        var credentials = SecureCredentials.TryCreate(component.CredentialName, CredentialResolutionContext.None);
        if (credentials == null)
            return;

        foreach (var source in credentials.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead))
        {
            var target = component.GetType().GetProperty(source.Name, BindingFlags.Public | BindingFlags.Instance);
            if (target == null || !target.CanWrite || target.GetIndexParameters().Length > 0 || !string.IsNullOrEmpty(target.GetValue(component)?.ToString()))
                continue;

            var value = source.GetValue(credentials);
            if (value is SecureString secure && target.PropertyType == typeof(string))
                value = AH.Unprotect(secure);
            if (value != null && target.PropertyType.IsInstanceOfType(value))
                target.SetValue(component, value);
        }
    }
}
