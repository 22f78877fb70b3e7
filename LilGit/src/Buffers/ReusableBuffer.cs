/*
 * Reads from a stream into one pooled array that is reused across calls, so each returned span is
 * valid only until the next read or Dispose. ReadBlock and ReadUntil both grow the array on
 * demand.
 */
namespace LilGit.Buffers;

using System.Buffers;
using System.Buffers.Binary;

internal sealed class ReusableBuffer(Stream stream, int initialSize = 128) : IDisposable
{
    public void Dispose()
    {
        if (!disposed)
        {
            ArrayPool<byte>.Shared.Return(buffer);
            disposed = true;
        }
    }

    public ReadOnlySpan<byte> ReadBlock(int length)
    {
        // A zero-length read returns empty without touching the stream.
        if (length == 0) return [];
        EnsureSize(length);
        var span = buffer.AsSpan(0, length);
        stream.ReadExactly(span);
        return span;
    }

    public ReadOnlySpan<byte> ReadUntil(byte boundary)
    {
        int offset = 0;
        while (true)
        {
            bool done = stream.ReadUntil(buffer.AsSpan(offset), boundary, out int read);
            offset += read;
            if (done) break;
            Expand();
        }
        return buffer.AsSpan(0, offset);
    }

    public GitSha1ObjectId ReadHash() => new(ReadBlock(20));

    /// <summary>
    /// Git stores these integers big-endian.
    /// </summary>
    public uint ReadUInt32() => BinaryPrimitives.ReadUInt32BigEndian(ReadBlock(4));

    private void EnsureSize(int length)
    {
        if (buffer.Length < length)
        {
            var current = buffer;
            buffer = ArrayPool<byte>.Shared.Rent(length);
            ArrayPool<byte>.Shared.Return(current);
        }
    }

    private void Expand()
    {
        var current = buffer;
        // Doubling keeps regrowth rare, e.g. 128, 256, 512.
        buffer = ArrayPool<byte>.Shared.Rent(buffer.Length * 2);
        // The bytes already read before the boundary must carry over, so the old array is copied
        // in.
        Array.Copy(current, buffer, current.Length);
        ArrayPool<byte>.Shared.Return(current);
    }

    private byte[] buffer = ArrayPool<byte>.Shared.Rent(initialSize);
    private bool disposed;
}
