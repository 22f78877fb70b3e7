/*
 * A message reporting a server's new status text, optionally with details of an error.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class ServerStatusChangedMessage : ServiceMessage
{
    public ServerStatusChangedMessage()
    {
    }

    public ServerStatusChangedMessage(int serverId, string status, Exception exception = null)
    {
        this.ServerId = serverId;
        this.Status = status;
        // Only the exception's message and stack trace are kept, as strings, so the exception
        // object itself is not stored. Both stay null when no exception is passed.
        if (exception != null)
        {
            this.ExceptionMessage = exception.Message;
            this.ExceptionStackTrace = exception.StackTrace;
        }
    }

    [SlimSerializable]
    public int ServerId { get; set; }

    [SlimSerializable]
    public string Status { get; set; }

    [SlimSerializable]
    public string ExceptionMessage { get; set; }

    [SlimSerializable]
    public string ExceptionStackTrace { get; set; }
}
