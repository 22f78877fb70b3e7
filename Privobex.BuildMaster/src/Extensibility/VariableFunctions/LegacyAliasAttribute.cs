namespace Privobex.BuildMaster.Extensibility.VariableFunctions;

/// <summary>
/// The name a variable function had in the older model (without the $ and parentheses), by which
/// older plans still call it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class LegacyAliasAttribute : Attribute
{
    public LegacyAliasAttribute(string legacyAlias)
    {
        this.LegacyAlias = legacyAlias;
    }

    public string LegacyAlias { get; }
}
