// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>A destination of the messages written through <see cref="Logger"/>.</summary>
public interface IMessenger
{
    void Message(IMessage message);
}
