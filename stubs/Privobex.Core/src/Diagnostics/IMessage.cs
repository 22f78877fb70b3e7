// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>A log message.</summary>
public interface IMessage
{
    MessageLevel Level { get; }
    string Message { get; }
    string Category { get; }
    string Details { get; }
    object ContextData { get; }
}
