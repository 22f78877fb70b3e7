// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Messaging;

/// <summary>Base of the messages the web application and the service send each other.</summary>
[Serializable]
public abstract class ServiceMessageBase
{
}
