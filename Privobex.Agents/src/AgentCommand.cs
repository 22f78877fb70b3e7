using System.Reflection;

namespace Privobex.Agents;

/// <summary>
/// A request sent to an agent. On the wire a command is its 16-byte Id followed by its own
/// serialized fields; the message type code comes from its <see cref="AgentCommandAttribute"/>.
/// The agent side runs <see cref="ExecuteAsync"/>.
/// </summary>
public abstract class AgentCommand
{
    private static readonly Lazy<Dictionary<int, Type>> commandTypes = new(
        () => typeof(AgentCommand).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(AgentCommand).IsAssignableFrom(t) && t.GetCustomAttribute<AgentCommandAttribute>() != null)
            .ToDictionary(t => t.GetCustomAttribute<AgentCommandAttribute>().MessageTypeCode)
    );

    /// <summary>Assigned when the command is sent; replies are matched to it.</summary>
    public Guid? Id { get; set; }

    /// <summary>On the agent side, sends progress data back for this command (a type 1 reply).</summary>
    internal Action<byte[]> ProgressSink { get; set; }

    /// <summary>Runs the command on the agent.</summary>
    public virtual Task ExecuteAsync() => throw new NotSupportedException(this.GetType().Name + " cannot be executed here.");

    /// <summary>Handles progress data the agent sent for this command.</summary>
    public virtual void ProcessData(Stream stream)
    {
    }

    /// <summary>Called on the agent as the command arrives, before it and the commands after it run.</summary>
    internal virtual void OnReceived()
    {
    }

    /// <summary>Runs the command on the agent and writes its response, if it has one.</summary>
    internal virtual Task RunAsync(Stream response) => this.ExecuteAsync();

    internal void SerializeInternal(Stream stream)
    {
        stream.Write((this.Id ?? Guid.Empty).ToByteArray(), 0, 16);
        this.Serialize(stream);
    }
    internal void DeserializeInternal(Stream stream)
    {
        var id = new byte[16];
        if (stream.ReadBlock(id, 0, 16) != 16)
            throw new AgentConnectionException(AgentConnectionError.InvalidMessageData);
        this.Id = new Guid(id);
        this.Deserialize(stream);
    }

    /// <summary>Creates the command class registered for a message type code, or null when there is none.</summary>
    internal static AgentCommand Create(int messageTypeCode)
    {
        return commandTypes.Value.TryGetValue(messageTypeCode, out var type) ? (AgentCommand)Activator.CreateInstance(type, true) : null;
    }

    protected abstract void Serialize(Stream stream);
    protected abstract void Deserialize(Stream stream);
}
