// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;

namespace Privobex.ExecutionEngine.Mapping
{
    /// <summary>
    /// An operation that takes its statement's arguments itself instead of having them set on its
    /// [ScriptAlias] properties: the host gives it the default (positional) argument, the named ones,
    /// and the output arguments, whose values it reads back after the run.
    /// </summary>
    public interface ICustomArgumentMapper
    {
        RuntimeValue DefaultArgument { set; }
        IReadOnlyDictionary<string, RuntimeValue> NamedArguments { set; }
        IDictionary<string, RuntimeValue> OutArguments { get; set; }
    }
}
