/*
 * Carries a request to read a byte range from a file named by a GUID, and carries the returned
 * bytes back. The request is a fixed 28-byte little-endian record of GUID, offset and length. The
 * reply goes through SerializeFileData and DeserializeFileData, which write a flag byte and a
 * 4-byte length before the data and deflate larger payloads. Both sides must use the same field
 * order and sizes.
 */
using System.IO.Compression;
using System.Buffers.Binary;

namespace Privobex.Agents.Commands;

[AgentCommand(AgentCommandType.FileRead)]
internal sealed class FileReadCommand : AgentCommand<byte[]>
{
    public Guid FileId { get; set; }
    public long Offset { get; set; }
    public int Length { get; set; }

    public override Task<byte[]> GetResponseAsync()
    {
        return RemoteFileHost.ReadFileAsync(this.FileId, this.Offset, this.Length);
    }

    protected override void Serialize(Stream stream)
    {
        // The GUID takes 16 bytes, Offset takes 8 bytes at 16 and Length takes 4 bytes at 24, for
        // 28 in all.
        Span<byte> buffer = stackalloc byte[28];
        _ = this.FileId.TryWriteBytes(buffer) ? true : throw new InvalidOperationException("Could not write file ID to span.");
        BinaryPrimitives.WriteInt64LittleEndian(buffer[16..], this.Offset);
        BinaryPrimitives.WriteInt32LittleEndian(buffer[24..], this.Length);
        stream.Write(buffer);
    }
    protected override void Deserialize(Stream stream)
    {
        Span<byte> buffer = stackalloc byte[28];
        stream.ReadBlock(buffer);
        this.FileId = new(buffer[..16].ToArray()); // net48: Guid has no span constructor
        this.Offset = BinaryPrimitives.ReadInt64LittleEndian(buffer[16..]);
        this.Length = BinaryPrimitives.ReadInt32LittleEndian(buffer[24..]);
    }

    public override void SerializeResponse(Stream stream, byte[] result)
    {
        SerializeFileData(stream, result);
    }
    public override byte[] DeserializeResponse(Stream stream)
    {
        return DeserializeFileData(stream);
    }

    internal static void SerializeFileData(Stream stream, ReadOnlySpan<byte> data)
    {
        Span<byte> lengthBuffer = stackalloc byte[4];

        BinaryPrimitives.WriteInt32LittleEndian(lengthBuffer, data.Length);
        // For example, 999 bytes go raw with flag 0 and 1000 bytes go deflated with flag 1, and
        // the length prefix is always the uncompressed size.
        if (data.Length < 1000)
        {
            stream.WriteByte(0);
            stream.Write(lengthBuffer);
            if (!data.IsEmpty)
                stream.Write(data);
        }
        else
        {
            stream.WriteByte(1);
            stream.Write(lengthBuffer);
            // Passing true keeps the caller's stream open, and disposing the DeflateStream at the
            // end of the method writes the final compressed block.
            using var ds = new DeflateStream(stream, CompressionLevel.Fastest, true);
            ds.Write(data);
        }
    }
    internal static byte[] DeserializeFileData(Stream stream)
    {
        var isCompressed = stream.ReadByte() != 0;

        Span<byte> lengthBuffer = stackalloc byte[4];
        stream.ReadBlock(lengthBuffer);
        var dataLength = BinaryPrimitives.ReadInt32LittleEndian(lengthBuffer);
        // Corrupt input with a negative length would otherwise make the array allocation fail.
        if (dataLength < 0)
            throw new InvalidDataException("Invalid file data length.");
        var data = new byte[dataLength];

        if (!isCompressed)
        {
            stream.ReadBlock(data);
        }
        else
        {
            using var ds = new DeflateStream(stream, CompressionMode.Decompress, true);
            // The length prefix sets how many decompressed bytes are read.
            ds.ReadBlock(data);
        }

        return data;
    }
}
