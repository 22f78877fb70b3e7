/*
 * A message pairing a name with optional arguments of any type. Arguments stays null when the
 * two-argument constructor omits it.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class RunExecuterMessage : ServiceMessage
{
    public RunExecuterMessage()
    {
    }

    public RunExecuterMessage(string name, object arguments = null)
    {
        this.Name = name;
        this.Arguments = arguments;
    }

    [SlimSerializable]
    public string Name { get; set; }

    [SlimSerializable]
    public object Arguments { get; set; }
}
