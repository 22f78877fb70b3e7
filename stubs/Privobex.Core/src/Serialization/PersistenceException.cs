// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>Persisted-object XML that can't be read into an object.</summary>
[Serializable]
public sealed class PersistenceException : Exception
{
    public PersistenceException(string message) : base(message)
    {
    }
}
