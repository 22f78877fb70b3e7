/*
 * A message carrying one execution id. The parameterless constructor leaves ExecutionId at 0 until
 * it is set.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class GetExecutionStatusMessage : ServiceMessage
{
    public GetExecutionStatusMessage()
    {
    }

    public GetExecutionStatusMessage(int executionId)
    {
        this.ExecutionId = executionId;
    }

    [SlimSerializable]
    public int ExecutionId { get; set; }
}
