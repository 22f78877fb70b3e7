// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Licensing;

/// <summary>A license key or activation that is missing, invalid or not complied with.</summary>
[Serializable]
public class LicensingException : Exception
{
    public LicensingException(string message) : base(message)
    {
    }

    public LicensingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
