// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>How a script takes a parameter.</summary>
[Flags]
public enum ScriptParameterUsage
{
    Default = 0,
    Static = 1,
    Dynamic = 2,
    Out = 4
}
