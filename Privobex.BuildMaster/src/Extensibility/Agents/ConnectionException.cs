namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// Thrown when a connection to an outside system (such as a provider's server) cannot be made.
/// </summary>
public class ConnectionException : Exception
{
    public ConnectionException(string message)
        : base(message)
    {
    }
    public ConnectionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
