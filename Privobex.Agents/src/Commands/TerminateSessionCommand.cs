namespace Privobex.Agents.Commands;

/// <summary>Closes a session opened by <see cref="CreateSessionCommand"/>; sent without waiting for a reply.</summary>
[AgentCommand(AgentCommandType.TerminateSession)]
internal sealed class TerminateSessionCommand : AgentCommand
{
    public int SessionId { get; set; }

    protected override void Serialize(Stream stream) => stream.WriteInt32(this.SessionId);
    protected override void Deserialize(Stream stream) => this.SessionId = stream.ReadInt32();
}
