// Replacement for the maker's SDK library: only the members this product calls.
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>Names a component, or a component's property, in plans (OtterScript).</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
public sealed class ScriptAliasAttribute : Attribute
{
    public ScriptAliasAttribute(string alias)
    {
        if (string.IsNullOrWhiteSpace(alias))
            throw new ArgumentNullException(nameof(alias));
        this.Alias = alias;
    }

    public string Alias { get; }
    /// <summary>An obsolete alias is still accepted in plans but is never the one written.</summary>
    public bool Obsolete { get; set; }

    /// <summary>The first alias that is not obsolete, else the first alias; null when the member has none.</summary>
    public static ScriptAliasAttribute GetPreferredScriptAlias(MemberInfo member)
    {
        if (member == null)
            return null;
        var aliases = member.GetCustomAttributes<ScriptAliasAttribute>(false).ToList();
        return aliases.FirstOrDefault(a => !a.Obsolete) ?? aliases.FirstOrDefault();
    }
}
