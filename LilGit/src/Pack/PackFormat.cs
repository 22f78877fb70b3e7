using System.Buffers.Binary;

namespace LilGit.Pack;

/// <summary>
/// The parts of Git's pack format shared by the readers and the writer: entry headers and deltas.
/// </summary>
internal static class PackFormat
{
    public static ReadOnlySpan<byte> PackSignature => "PACK"u8;

    /// <summary>
    /// Parses the 12-byte pack header ("PACK", version 2 or 3, object count).
    /// </summary>
    public static int ParsePackHeader(ReadOnlySpan<byte> header)
    {
        if (header.Length < 12 || !header.StartsWith(PackSignature))
            throw new InvalidDataException("Not a Git packfile.");
        var version = BinaryPrimitives.ReadUInt32BigEndian(header[4..]);
        if (version is not 2 and not 3)
            throw new InvalidDataException($"Unsupported packfile version {version}.");
        return checked((int)BinaryPrimitives.ReadUInt32BigEndian(header[8..]));
    }

    /// <summary>
    /// Parses an entry header from the start of <paramref name="entry"/>: type and size, then the
    /// base offset distance (ofs-delta) or the base id (ref-delta). Returns the header length.
    /// </summary>
    public static int ParseEntryHeader(ReadOnlySpan<byte> entry, out GitPackedObjectType type, out int size, out long baseDistance, out GitSha1ObjectId baseId)
    {
        int pos = 0;
        byte b = entry[pos++];
        type = (GitPackedObjectType)((b >> 4) & 7);
        long length = b & 0xF;
        int shift = 4;
        while ((b & 0x80) != 0)
        {
            b = entry[pos++];
            length |= (long)(b & 0x7F) << shift;
            shift += 7;
        }

        size = checked((int)length);
        baseDistance = 0;
        baseId = default;

        if (type == GitPackedObjectType.OffsetDelta)
        {
            // Big-endian 7-bit groups with 1 added per continuation, as in git's index-pack.
            b = entry[pos++];
            baseDistance = b & 0x7F;
            while ((b & 0x80) != 0)
            {
                b = entry[pos++];
                baseDistance = ((baseDistance + 1) << 7) | (long)(b & 0x7F);
            }
        }
        else if (type == GitPackedObjectType.HashDelta)
        {
            baseId = new GitSha1ObjectId(entry.Slice(pos, 20));
            pos += 20;
        }
        else if (type is GitPackedObjectType.Unknown or (GitPackedObjectType)5)
        {
            throw new InvalidDataException($"Invalid packed object type {(int)type}.");
        }

        return pos;
    }

    /// <summary>
    /// Writes the type-and-size header of a whole (undeltified) entry.
    /// </summary>
    public static void WriteEntryHeader(Stream stream, GitPackedObjectType type, long size)
    {
        Span<byte> header = stackalloc byte[10];
        int pos = 0;
        byte b = (byte)(((int)type << 4) | (int)(size & 0xF));
        size >>= 4;
        while (size != 0)
        {
            header[pos++] = (byte)(b | 0x80);
            b = (byte)(size & 0x7F);
            size >>= 7;
        }

        header[pos++] = b;
        stream.Write(header[..pos]);
    }

    /// <summary>
    /// Reads the result size from a delta's header (base size, then result size).
    /// </summary>
    public static int GetDeltaResultSize(ReadOnlySpan<byte> delta)
    {
        delta.ReadVariableLengthUInt32(out int used);
        return checked((int)delta[used..].ReadVariableLengthUInt32(out _));
    }

    /// <summary>
    /// Rebuilds an object from its base and a delta: copy instructions take ranges of the base,
    /// insert instructions carry literal bytes. <paramref name="result"/> must be exactly the size
    /// <see cref="GetDeltaResultSize"/> gives.
    /// </summary>
    public static void ApplyDelta(ReadOnlySpan<byte> baseData, ReadOnlySpan<byte> delta, Span<byte> result)
    {
        var baseSize = delta.ReadVariableLengthUInt32(out int pos);
        var resultSize = delta[pos..].ReadVariableLengthUInt32(out int used);
        pos += used;
        if (baseSize != baseData.Length || resultSize != result.Length)
            throw new InvalidDataException("Delta does not match its base.");

        int output = 0;
        while (pos < delta.Length)
        {
            byte cmd = delta[pos++];
            if ((cmd & 0x80) != 0)
            {
                uint offset = 0, count = 0;
                if ((cmd & 0x01) != 0) offset = delta[pos++];
                if ((cmd & 0x02) != 0) offset |= (uint)delta[pos++] << 8;
                if ((cmd & 0x04) != 0) offset |= (uint)delta[pos++] << 16;
                if ((cmd & 0x08) != 0) offset |= (uint)delta[pos++] << 24;
                if ((cmd & 0x10) != 0) count = delta[pos++];
                if ((cmd & 0x20) != 0) count |= (uint)delta[pos++] << 8;
                if ((cmd & 0x40) != 0) count |= (uint)delta[pos++] << 16;
                if (count == 0) count = 0x10000;

                if ((ulong)offset + count > (ulong)baseData.Length || output + count > result.Length)
                    throw new InvalidDataException("Delta copy is out of range.");
                baseData.Slice((int)offset, (int)count).CopyTo(result[output..]);
                output += (int)count;
            }
            else if (cmd != 0)
            {
                if (pos + cmd > delta.Length || output + cmd > result.Length)
                    throw new InvalidDataException("Delta insert is out of range.");
                delta.Slice(pos, cmd).CopyTo(result[output..]);
                pos += cmd;
                output += cmd;
            }
            else
            {
                throw new InvalidDataException("Invalid delta instruction.");
            }
        }

        if (output != result.Length)
            throw new InvalidDataException("Delta result is shorter than declared.");
    }
}
