/*
 * A message carrying one integer Id. The parameterless constructor leaves it 0 until set.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class RunResourceMonitorMessage : ServiceMessage
{
    public RunResourceMonitorMessage()
    {
    }

    public RunResourceMonitorMessage(int id)
    {
        this.Id = id;
    }

    [SlimSerializable]
    public int Id { get; set; }
}
