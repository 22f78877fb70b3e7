namespace Privobex.Agents.Commands;

/// <summary>Cancels a job the agent is running for an <see cref="ExecuteJobCommand"/>; sent without waiting for a reply.</summary>
[AgentCommand(AgentCommandType.CancelJob)]
internal sealed class CancelJobCommand : AgentCommand
{
    /// <summary>The id of the <see cref="ExecuteJobCommand"/>.</summary>
    public Guid JobId { get; set; }

    public override Task ExecuteAsync()
    {
        ExecuteJobCommand.Cancel(this.JobId);
        return Task.CompletedTask;
    }

    protected override void Serialize(Stream stream) => stream.Write(this.JobId.ToByteArray(), 0, 16);
    protected override void Deserialize(Stream stream)
    {
        var id = new byte[16];
        if (stream.ReadBlock(id, 0, 16) != 16)
            throw new EndOfStreamException();
        this.JobId = new Guid(id);
    }
}
