namespace Privobex.BuildMaster.Extensibility.Providers;

/// <summary>
/// Thrown by a provider when the system it connects to reports an error.
/// </summary>
public class ProviderException : Exception
{
    public ProviderException(string message)
        : base(message)
    {
    }
    public ProviderException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
