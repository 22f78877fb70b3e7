using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

/// <summary>
/// Message sent to the BuildMaster Service to shut itself down if it is unable to connect to the database.
/// </summary>
public sealed class DatabaseConnectionErrorMessage : ServiceMessage
{
    /// <summary>
    /// Parameterless constructor, used when the message is created without text.
    /// </summary>
    public DatabaseConnectionErrorMessage()
    {
    }
    /// <summary>
    /// Carries the error text for the service to record before it shuts down.
    /// </summary>
    public DatabaseConnectionErrorMessage(string message)
    {
        this.Message = message;
    }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    [SlimSerializable]
    public string Message { get; set; } = null!;

}
