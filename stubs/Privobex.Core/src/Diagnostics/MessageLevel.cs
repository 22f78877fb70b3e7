// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Severity of a log message; the numbers are stored in the database.</summary>
public enum MessageLevel
{
    Debug = 0,
    Information = 10,
    Warning = 20,
    Error = 30
}
