/*
 * Stream and span helpers for pack data: reading bytes up to a delimiter, decoding two
 * variable-length integer encodings and the packed object header, and writing object IDs and
 * big-endian integers.
 */
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.InteropServices;

using LilGit.Pack;

namespace LilGit;

internal static class InternalExtensions
{
    /// <summary>
    /// Copies bytes into buffer until the boundary byte, end of stream, or a full buffer; the
    /// boundary is consumed but not stored. Returns false when the buffer filled before either stop
    /// condition was seen.
    /// </summary>
    public static bool ReadUntil(this Stream stream, Span<byte> buffer, byte boundary, out int bytesRead)
    {
        bool isOneOf(int value, int v1, int v2) => value == v1 || value == v2;
        int b = 0;
        int i = 0;
        while (i < buffer.Length && !isOneOf(b = stream.ReadByte(), boundary, -1))
            buffer[i++] = (byte)b;
        bytesRead = i;
        return b == boundary || b == -1;
    }

    /// <summary>
    /// Reads a variable-length encoded unsigned 32-bit integer from the byte span.
    /// </summary>
    public static uint ReadVariableLengthUInt32(this scoped ReadOnlySpan<byte> buffer, out int bytesRead)
    {
        uint value = 0;
        int shift = 0;
        bytesRead = 0;
        foreach (byte b in buffer)
        {
            // Seven bits per byte, lowest group first, high bit set on every byte but the last:
            // 0x96 0x01 gives 0x16 | (1 << 7) = 150. Running out of bytes before a clear high bit
            // throws EndOfStreamException.
            value |= unchecked((b & 0x7FU) << shift);
            shift += 7;
            bytesRead += 1;
            if ((b & 0x80) == 0)
                return value;
        }
        return (uint)ThrowEndOfStreamException();
    }

    /// <summary>
    /// Reads a variable-length encoded unsigned 32-bit integer from the stream.
    /// </summary>
    public static uint ReadVariableLengthUInt32(this Stream stream)
    {
        uint value = 0;
        int shift = 0;
        int b;
        do
        {
            if ((b = stream.ReadByte()) == -1)
                ThrowEndOfStreamException();
            value |= unchecked((uint)((b & 0x7F) << shift));
            shift += 7;
        } while ((b & 0x80) != 0);

        return value;
    }

    /// <summary>
    /// Groups come most significant first, and each continuation adds 1 before the next shift, so
    /// 0x80 0x00 decodes to (0 + 1) &lt;&lt; 7 = 128, just past the largest one-byte value 127.
    /// </summary>
    public static long ReadVariableLengthOffset(this Stream stream)
    {
        long value = 0U;
        int b;
        do
        {
            if ((b = stream.ReadByte()) == -1)
                ThrowEndOfStreamException();
            value <<= 7;
            value |= b & 0x7FU;
            if ((b & 128) != 0)
                value++;
        } while ((b & 128) != 0);
        return value;
    }

    /// <summary>
    /// The varint places the first byte's bits 0–6 low and continuation bits from bit 7 up; type is
    /// bits 4–6, and shifting the upper part right by 3 puts those bits after the 4 low size bits.
    /// Bytes 0x95 0x0A give 1301, type 1 and length (1280 &gt;&gt; 3) | 5 = 165.
    /// </summary>
    public static (GitPackedObjectType, uint) ReadBinaryObjectHeader(this Stream stream)
    {
        uint firstByte = stream.ReadVariableLengthUInt32();
        uint type = (firstByte & 0b01110000) >> 4;
        uint length = (firstByte & 0xFFFFFF80) >> 3
            | (firstByte & 0b1111);
        return ((GitPackedObjectType)type, length);
    }

    /// <summary>
    /// Writes an ObjectId to the stream as 20 raw bytes.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="id">The object ID.</param>
    public static void Write(this Stream stream, in GitSha1ObjectId id)
    {
        stream.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<GitSha1ObjectId>(in id)));
    }

    public static void WriteBigEndian(this Stream stream, int value)
    {
        Span<byte> buffer = stackalloc byte[sizeof(int)];
        BinaryPrimitives.WriteInt32BigEndian(buffer, value);
        stream.Write(buffer);
    }

    /// <summary>
    /// Declared to return int so it can sit inside expressions, as in the cast in the span reader.
    /// </summary>
    [DoesNotReturn]
    public static int ThrowEndOfStreamException() =>
        throw new EndOfStreamException();
}
