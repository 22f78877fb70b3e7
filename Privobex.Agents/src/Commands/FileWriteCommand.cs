namespace Privobex.Agents.Commands;

/// <summary>Writes data at an offset of a file opened by <see cref="FileOpenCommand"/>.</summary>
[AgentCommand(AgentCommandType.FileWrite)]
internal sealed class FileWriteCommand : AgentCommand
{
    public Guid FileId { get; set; }
    public long Offset { get; set; }
    public byte[] Data { get; set; } = [];

    public override Task ExecuteAsync() => RemoteFileHost.WriteFileAsync(this.FileId, this.Offset, this.Data);

    protected override void Serialize(Stream stream)
    {
        stream.Write(this.FileId.ToByteArray(), 0, 16);
        stream.Write(BitConverter.GetBytes(this.Offset), 0, 8);
        FileReadCommand.SerializeFileData(stream, this.Data);
    }
    protected override void Deserialize(Stream stream)
    {
        var buffer = new byte[16];
        if (stream.ReadBlock(buffer, 0, 16) != 16)
            throw new EndOfStreamException();
        this.FileId = new Guid(buffer);
        if (stream.ReadBlock(buffer, 0, 8) != 8)
            throw new EndOfStreamException();
        this.Offset = BitConverter.ToInt64(buffer, 0);
        this.Data = FileReadCommand.DeserializeFileData(stream);
    }
}
