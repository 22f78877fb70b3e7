/*
 * Asks the remote host to open a file with the given mode, access and share flags, and carries
 * back a Guid, a long and a byte array. The request is a length-prefixed UTF-8 name followed by
 * three single bytes. The reply is a 16-byte Guid, an 8-byte long and file data in
 * FileReadCommand's format, so both directions must keep this field order.
 */
using System.Buffers.Binary;
using System.Text;

namespace Privobex.Agents.Commands;

[AgentCommand(AgentCommandType.FileOpen)]
internal sealed class FileOpenCommand : AgentCommand<Tuple<Guid, long, byte[]>>
{
    public string? FileName { get; set; }
    public FileMode FileMode { get; set; }
    public FileAccess FileAccess { get; set; }
    public FileShare FileShare { get; set; }

    public override Task<Tuple<Guid, long, byte[]>> GetResponseAsync()
    {
        return RemoteFileHost.OpenFileAsync(this.FileName!, this.FileMode, this.FileAccess, this.FileShare);
    }

    public override void SerializeResponse(Stream stream, Tuple<Guid, long, byte[]> result)
    {
        stream.Write(result.Item1.ToByteArray(), 0, 16);
        stream.Write(BitConverter.GetBytes(result.Item2), 0, 8);
        FileReadCommand.SerializeFileData(stream, result.Item3);
    }
    public override Tuple<Guid, long, byte[]> DeserializeResponse(Stream stream)
    {
        var buffer = new byte[16];
        stream.Read(buffer, 0, 16);
        var fileId = new Guid(buffer);
        stream.Read(buffer, 0, 8);
        var length = BitConverter.ToInt64(buffer, 0);
        var data = FileReadCommand.DeserializeFileData(stream);
        // The long is read into the same 16-byte buffer, and ToInt64 looks only at its first 8
        // bytes; a null or empty byte array comes back as null.
        return Tuple.Create(fileId, length, data != null && data.Length > 0 ? data : null!);
    }
    protected override void Serialize(Stream stream)
    {
        // leaveOpen is true, so disposing the writer does not close the caller's stream, which can
        // go on to hold more data.
        using (var bw = new BinaryWriter(stream, new UTF8Encoding(false), true))
        {
            bw.Write(this.FileName!);
            // Each enum is cut to a single byte, so only values from 0 to 255 survive the round
            // trip.
            bw.Write((byte)this.FileMode);
            bw.Write((byte)this.FileAccess);
            bw.Write((byte)this.FileShare);
        }
    }
    protected override void Deserialize(Stream stream)
    {
        using (var br = new BinaryReader(stream, Encoding.UTF8, true))
        {
            this.FileName = br.ReadString();
            this.FileMode = (FileMode)br.ReadByte();
            this.FileAccess = (FileAccess)br.ReadByte();
            this.FileShare = (FileShare)br.ReadByte();
        }
    }
}
