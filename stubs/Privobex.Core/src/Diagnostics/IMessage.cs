// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>A log message.</summary>
public interface IMessage
{
    MessageLevel Level { get; }
    string Message { get; }
}
