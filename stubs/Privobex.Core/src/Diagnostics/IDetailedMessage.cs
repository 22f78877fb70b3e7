// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>A log message that carries the exception it reports.</summary>
public interface IDetailedMessage : IMessage
{
    Exception Exception { get; }
}
