/*
 * Tells the remote host to set a file's length. The wire form is the 16 Guid bytes followed by the
 * length as a little-endian Int64 from BinaryWriter, and the encoding has no effect because no
 * strings are written.
 */
using Privobex;

namespace Privobex.Agents.Commands;

[AgentCommand(AgentCommandType.FileSetLength)]
internal sealed class FileSetLengthCommand : AgentCommand
{
    public Guid FileId { get; set; }
    public long Length { get; set; }

    public override Task ExecuteAsync()
    {
        // Runs synchronously, so an exception from SetFileLength is thrown before any task is
        // returned.
        RemoteFileHost.SetFileLength(this.FileId, this.Length);
        return Task.CompletedTask;
    }

    protected override void Serialize(Stream stream)
    {
        using (var bw = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true))
        {
            bw.Write(this.FileId.ToByteArray());
            bw.Write(this.Length);
        }
    }
    protected override void Deserialize(Stream stream)
    {
        using (var br = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true))
        {
            this.FileId = new Guid(br.ReadBytes(16));
            this.Length = br.ReadInt64();
        }
    }
}
