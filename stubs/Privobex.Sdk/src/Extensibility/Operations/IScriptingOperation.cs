// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.ScriptLanguages;

namespace Privobex.Extensibility.Operations;

/// <summary>An operation that runs a script of some language.</summary>
public interface IScriptingOperation
{
    string Arguments { get; set; }
    IReadOnlyDictionary<string, string> EnvironmentVariables { get; set; }
    ScriptLanguageInfo ScriptLanguage { get; }
}
