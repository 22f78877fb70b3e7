// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.UPack.Net;

/// <summary>A package's install files (install script, variables, credentials) that can't be read.</summary>
[Serializable]
public class RompException : Exception
{
    public RompException(string message) : base(message)
    {
    }

    public RompException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
