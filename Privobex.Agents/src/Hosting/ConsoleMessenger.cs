/*
 * Exchanges length-prefixed binary messages over the console's standard input and output, carrying
 * every byte as two hex characters. Each message begins with a 4-byte little-endian length.
 * GetNextMessage reads that length and then collects exactly that many bytes into a MemoryStream.
 * SendMessageAsync writes the length, the header and the payload while holding a lock that lets
 * only one send run at a time. Read and Write convert between bytes and hex text through reusable
 * char buffers, and Write ends every chunk with a line break.
 */
#nullable enable
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents.Hosting;

// write 0 for agent initiated exit
// write X for X bytes of data following

internal sealed class ConsoleMessenger : IAgentMessenger
{
    /// <summary>
    /// Read grows this buffer to twice the requested byte count, because each byte arrives as two
    /// hex characters. It never shrinks.
    /// </summary>
    private char[] textReadBuffer = new char[8192];
    /// <summary>
    /// Holds one hex-encoded chunk, so Write can send at most 2048 bytes per chunk.
    /// </summary>
    private readonly char[] textWriteBuffer = new char[4096];
    /// <summary>
    /// Allows one send at a time, so the length, header and payload of two messages never
    /// interleave on stdout.
    /// </summary>
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private bool disposed;

    /// <summary>
    /// The console read runs synchronously, and its result is wrapped in an already completed task.
    /// </summary>
    public Task<Stream?> GetNextMessageAsync() => Task.FromResult(GetNextMessage());
    public async Task SendMessageAsync(ReadOnlyMemory<byte> header, Stream payload)
    {
        ArgumentNullException.ThrowIfNull(payload);
        if (disposed)
            throw new ObjectDisposedException(nameof(SharedMemoryMessenger));

        await sendLock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Counts only what remains from the current position. For example, a 100-byte stream
            // at position 40 yields 60.
            var payloadLength = (int)(payload.Length - payload.Position);

            // The prefix covers header plus payload, which matches the single length that
            // GetNextMessage reads before it collects the body.
            Write(header.Length + payloadLength);
            if (!header.IsEmpty)
                Write(header.Span);

            if (payload.Length > 0)
            {

                // The pool may return an array larger than requested, and each ReadAsync fills up
                // to the whole rented array.
                var buffer = ArrayPool<byte>.Shared.Rent(Math.Min(payloadLength, 81920));

                var read = await payload.ReadAsync(buffer).ConfigureAwait(false);
                while (read > 0)
                {
                    Write(buffer.AsSpan(0, read));

                    read = await payload.ReadAsync(buffer).ConfigureAwait(false);
                }

                ArrayPool<byte>.Shared.Return(buffer);
            }
        }
        finally
        {
            // Release is skipped after Dispose because the semaphore has already been disposed by
            // then.
            if (!disposed)
                sendLock.Release();
        }
    }

    public void Dispose()
    {
        if (!disposed)
        {
            this.sendLock.Dispose();
            disposed = true;
        }
    }

    /// <summary>
    /// Decodes each pair of hex characters into one byte, high digit first. For example, "0aFF"
    /// becomes 0x0A, 0xFF. The source needs an even length, and the target must hold half of it.
    /// </summary>
    public static void CopyHex(string source, Span<byte> target)
    {
        for (int ti = 0, si = 0; si < source.Length; ++ti, si += 2)
        {
            int by = (ParseHex(source[si]) << 4) | ParseHex(source[si + 1]);
            target[ti] = unchecked((byte)by);
        }
    }
    /// <summary>
    /// Performs the same decode over only the first sourceLength characters, so a reused, larger
    /// buffer can be passed in.
    /// </summary>
    public static void CopyHex(char[] source, int sourceLength, Span<byte> target)
    {
        for (int ti = 0, si = 0; si < sourceLength; ++ti, si += 2)
        {
            int by = (ParseHex(source[si]) << 4) | ParseHex(source[si + 1]);
            target[ti] = unchecked((byte)by);
        }
    }

    /// <summary>
    /// Encodes each byte as two lowercase hex characters, high nibble first. The target needs twice
    /// the source length.
    /// </summary>
    public static void CopyHex(ReadOnlySpan<byte> source, char[] target)
    {
        for (int ti = 0; ti < source.Length; ++ti)
        {
            target[ti * 2] = FormatHex(source[ti] >> 4);
            target[(ti * 2) + 1] = FormatHex(source[ti] & 0x0F);
        }
    }

    private Stream? GetNextMessage()
    {
        if (disposed)
            throw new ObjectDisposedException(nameof(SharedMemoryMessenger));

        var buffer = new byte[4096];

        const int magicSize = 4;

        // A read can return fewer than 4 bytes, so the loop tops up the prefix. End of input at
        // any point, including before the first byte, yields null.
        var totalRead = this.Read(buffer.AsSpan(0, magicSize));
        while (totalRead < magicSize)
        {
            var read = this.Read(buffer.AsSpan(totalRead, magicSize - totalRead));
            if (read == 0)
                return null;
            totalRead += read;
        }
        var messageLength = BinaryPrimitives.ReadInt32LittleEndian(buffer);

        // if agent initiated quit, we're done
        if (messageLength == 0)
            return Stream.Null;

        // If client initiated quit, we're done.
        if (messageLength < 0)
            return null;

        // We now have a message to read
        totalRead = 0; // reset for new message

        // The body is copied in pieces of up to 4096 bytes through the same scratch buffer.
        var ms = new MemoryStream(messageLength);
        do
        {
            // Each read is capped at the bytes still owed, so bytes belonging to the next message
            // are left on stdin.
            var read = this.Read(buffer.AsSpan(0, Math.Min(buffer.Length, messageLength - totalRead)));
            if (read == 0)
                return null;

            totalRead += read;
            ms.Write(buffer, 0, read);

        } while (totalRead < messageLength);

        // Rewinds so the caller reads the message from its first byte.
        ms.Position = 0;
        return ms;
    }

    private int Read(Span<byte> buffer)
    {
        if (buffer.Length * 2 > textReadBuffer.Length)
            Array.Resize(ref textReadBuffer, buffer.Length * 2);

        // ReadBlock returns fewer characters than asked only when input ends.
        int count = Console.In.ReadBlock(this.textReadBuffer, 0, buffer.Length * 2);
        // An odd count leaves half a byte. The code tries one more character, and if none comes it
        // drops the stray one. For example, 7 characters with no eighth become 6 characters, which
        // is 3 bytes.
        if (count % 2 == 1)
        {
            if (Console.In.ReadBlock(textReadBuffer, count, 1) != 0)
            {
                count++;
            }
            else
            {
                count--;
            }
        }

        if (count == 0) return 0;

        CopyHex(textReadBuffer, count, buffer);
        return count / 2;
    }

    private void Write(ReadOnlySpan<byte> buffer)
    {
        while (!buffer.IsEmpty)
        {
            // Caps each chunk at half the char buffer. For example, a 5000-byte span goes out as
            // 2048, 2048 and 904 bytes, each on its own line.
            var count = Math.Min(buffer.Length, textWriteBuffer.Length / 2);
            CopyHex(buffer.Slice(0, count), textWriteBuffer);
            Console.Out.Write(textWriteBuffer, 0, count * 2);
            Console.Out.WriteLine(); // ensure EOL, so we're on new line, later use indexOf line feed
            buffer = buffer.Slice(count);
        }
    }

    private void Write(int value)
    {
        // For example, 300 becomes bytes 2c 01 00 00 and is written as the text "2c010000".
        Span<byte> span = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(span, value);
        this.Write(span);
    }

    /// <summary>
    /// Accepts upper- and lowercase digits. Any other character throws.
    /// </summary>
    private static int ParseHex(char c)
    {
        if (c >= '0' && c <= '9') return c - '0';
        if (c >= 'a' && c <= 'f') return (c - 'a') + 0xA;
        if (c >= 'A' && c <= 'F') return (c - 'A') + 0xA;
        throw new ArgumentOutOfRangeException(nameof(c));
    }

    /// <summary>
    /// Always produces lowercase. Values 0 to 9 map to '0' to '9', and 10 to 15 map to 'a' to 'f'.
    /// </summary>
    private static char FormatHex(int value)
    {
        if (value < 0xA) return (char)('0' + value);
        else return (char)('a' + value - 0xA);
    }
}
