// Replacement for the maker's SDK library: only the members this product calls.
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>The namespace of an operation in plans (Namespace::Alias), on a type or on its assembly.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class ScriptNamespaceAttribute : Attribute
{
    public ScriptNamespaceAttribute(string @namespace)
    {
        if (string.IsNullOrWhiteSpace(@namespace))
            throw new ArgumentNullException(nameof(@namespace));
        this.Namespace = @namespace;
    }

    public string Namespace { get; }
    /// <summary>Whether plans write the operation without its namespace.</summary>
    public bool PreferUnqualified { get; set; }

    /// <summary>
    /// The type's namespace, else its assembly's; with <paramref name="withDefault"/> the assembly name when
    /// neither declares one.
    /// </summary>
    public static string GetScriptNamespace(Type type, bool withDefault = false)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        return type.GetCustomAttribute<ScriptNamespaceAttribute>()?.Namespace
            ?? type.Assembly.GetCustomAttribute<ScriptNamespaceAttribute>()?.Namespace
            ?? (withDefault ? type.Assembly.GetName().Name : null);
    }
}
