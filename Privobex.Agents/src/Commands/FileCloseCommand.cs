/*
 * Closes a remote file by its Guid through RemoteFileHost. The wire form is only the 16 bytes of
 * that Guid, written and read back in the same order.
 */
namespace Privobex.Agents.Commands;

[AgentCommand(AgentCommandType.FileClose)]
internal sealed class FileCloseCommand : AgentCommand
{
    public Guid FileId { get; set; }
    public override Task ExecuteAsync()
    {
        return RemoteFileHost.CloseFile(this.FileId);
    }
    protected override void Serialize(Stream stream)
    {
        stream.Write(this.FileId.ToByteArray(), 0, 16);
    }
    protected override void Deserialize(Stream stream)
    {
        var guidBytes = new byte[16];
        stream.Read(guidBytes, 0, guidBytes.Length);
        this.FileId = new Guid(guidBytes);
    }
}
