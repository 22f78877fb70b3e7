// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Buffers;
using System.Buffers.Binary;

namespace Privobex;

/// <summary>Stream helpers for reading whole blocks and little-endian integers.</summary>
public static class StreamExtensions
{
    /// <summary>Time allowed between the chunks of a block once its first bytes have arrived.</summary>
    private static readonly TimeSpan BlockTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Reads until <paramref name="count"/> bytes are read or the stream ends; returns the number read.</summary>
    public static int ReadBlock(this Stream stream, byte[] buffer, int offset, int count)
    {
        int total = 0;
        while (total < count)
        {
            int read = stream.Read(buffer, offset + total, count - total);
            if (read == 0)
                break;
            total += read;
        }
        return total;
    }
    /// <summary>Reads until the span is full or the stream ends; returns the number read.</summary>
    public static int ReadBlock(this Stream stream, Span<byte> buffer)
    {
        var array = ArrayPool<byte>.Shared.Rent(buffer.Length);
        try
        {
            int read = stream.ReadBlock(array, 0, buffer.Length);
            array.AsSpan(0, read).CopyTo(buffer);
            return read;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(array);
        }
    }
    public static async Task<int> ReadBlockAsync(this Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        int total = 0;
        while (total < count)
        {
            int read = await stream.ReadAsync(buffer, offset + total, count - total, cancellationToken).ConfigureAwait(false);
            if (read == 0)
                break;
            total += read;
        }
        return total;
    }
    /// <summary>
    /// Like ReadBlockAsync, but once the first bytes have arrived the rest of the block must follow
    /// within a fixed time, or OperationCanceledException is thrown.
    /// </summary>
    public static async Task<int> ReadBlockTimeoutAsync(this Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        if (count == 0)
            return 0;

        int total = await stream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
        if (total == 0)
            return 0;

        while (total < count)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeout.CancelAfter(BlockTimeout);
            var readTask = stream.ReadAsync(buffer, offset + total, count - total, timeout.Token);
            var finished = await Task.WhenAny(readTask, Task.Delay(Timeout.Infinite, timeout.Token)).ConfigureAwait(false);
            if (finished != readTask)
                throw new OperationCanceledException(timeout.Token);
            int read = await readTask.ConfigureAwait(false);
            if (read == 0)
                break;
            total += read;
        }
        return total;
    }
    public static int ReadInt32(this Stream stream)
    {
        var buffer = new byte[4];
        if (stream.ReadBlock(buffer, 0, 4) != 4)
            throw new EndOfStreamException();
        return BinaryPrimitives.ReadInt32LittleEndian(buffer);
    }
    public static void WriteInt32(this Stream stream, int value)
    {
        var buffer = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(buffer, value);
        stream.Write(buffer, 0, 4);
    }
    public static Task WriteInt32Async(this Stream stream, int value, CancellationToken cancellationToken = default)
    {
        var buffer = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(buffer, value);
        return stream.WriteAsync(buffer, 0, 4, cancellationToken);
    }
}
