// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics;

public enum MessageLevel
{
    Debug = 0,
    Information = 10,
    Warning = 20,
    Error = 30
}
