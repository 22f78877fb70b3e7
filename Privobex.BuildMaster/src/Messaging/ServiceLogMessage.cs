/*
 * A message carrying one log line and its MessageLevel. The parameterless constructor leaves both
 * at their defaults until set.
 */
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class ServiceLogMessage : ServiceMessage
{
    public ServiceLogMessage()
    {
    }

    public ServiceLogMessage(MessageLevel level, string message)
    {
        this.Level = level;
        this.Message = message;
    }

    [SlimSerializable]
    public MessageLevel Level { get; set; }

    [SlimSerializable]
    public string Message { get; set; }
}
