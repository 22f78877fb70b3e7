// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Messaging;

/// <summary>A message that could not be delivered or answered.</summary>
[Serializable]
public class MessengerException : Exception
{
    public MessengerException(string message) : base(message)
    {
    }

    public MessengerException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
