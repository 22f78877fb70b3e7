using System.IO.Hashing;
using System.Security.Cryptography;

namespace LilGit.Pack;

/// <summary>
/// Reads a packfile front to back for <see cref="SequentialPackReader"/>. Every Read returns at
/// most one byte, so a zlib decompressor reading an entry from it stops exactly at the end of
/// that entry and never takes the start of the next one (the pack stores no compressed lengths).
/// Underneath, the base stream is read in large blocks. The bytes handed out are hashed (SHA-1,
/// for the pack checksum) and checksummed (CRC-32, per entry, for the index).
/// </summary>
internal sealed class SequentialPackReaderStream(Stream baseStream) : Stream
{
    private readonly byte[] buffer = new byte[81920];
    private readonly IncrementalHash sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
    private readonly Crc32 crc32 = new();
    private long bufferStart;
    private int bufferLength, bufferPos, digestedPos;

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;

    /// <summary>
    /// The number of bytes the base stream holds so far (for a download: received so far).
    /// </summary>
    public override long Length => baseStream.Length;

    public override long Position
    {
        get => bufferStart + bufferPos;
        set => throw new NotSupportedException();
    }

    public override int ReadByte()
    {
        if (bufferPos == bufferLength && !Fill())
            return -1;
        return buffer[bufferPos++];
    }

    public override int Read(Span<byte> destination)
    {
        if (destination.IsEmpty)
            return 0;
        int b = ReadByte();
        if (b < 0)
            return 0;
        destination[0] = (byte)b;
        return 1;
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    /// <summary>
    /// Starts the CRC-32 of a new entry at the current position.
    /// </summary>
    public void BeginEntry()
    {
        Digest();
        crc32.Reset();
    }

    /// <summary>
    /// Returns the CRC-32 of the bytes read since <see cref="BeginEntry"/>.
    /// </summary>
    public uint EndEntry()
    {
        Digest();
        return crc32.GetCurrentHashAsUInt32();
    }

    /// <summary>
    /// Returns the SHA-1 of everything read so far (after the last entry: the pack checksum) and
    /// puts the base stream at the current position, so the trailer can be read from it directly.
    /// </summary>
    public GitSha1ObjectId Finish()
    {
        Digest();
        GitSha1ObjectId checksum = new(sha1.GetCurrentHash());
        if (baseStream.CanSeek)
            baseStream.Position = Position;
        return checksum;
    }

    /// <summary>
    /// Reads bytes at an earlier offset (to resolve a delta base again). This does not move the
    /// sequential position.
    /// </summary>
    public int ReadAt(long offset, Span<byte> destination)
    {
        baseStream.Position = offset;
        int total = 0;
        while (total < destination.Length)
        {
            int read = baseStream.Read(destination[total..]);
            if (read == 0)
                break;
            total += read;
        }

        return total;
    }

    /// <summary>
    /// A stream reading the base stream from an earlier offset, for decompressing an entry again.
    /// </summary>
    public Stream OpenAt(long offset) => new OffsetStream(this, offset);

    private void Digest()
    {
        if (bufferPos > digestedPos)
        {
            sha1.AppendData(buffer, digestedPos, bufferPos - digestedPos);
            crc32.Append(buffer.AsSpan(digestedPos, bufferPos - digestedPos));
            digestedPos = bufferPos;
        }
    }

    private bool Fill()
    {
        Digest();
        bufferStart += bufferLength;
        bufferLength = bufferPos = digestedPos = 0;
        // The base stream may have been moved by ReadAt in between.
        if (baseStream.CanSeek)
            baseStream.Position = bufferStart;
        bufferLength = baseStream.Read(buffer);
        return bufferLength > 0;
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            sha1.Dispose();
        base.Dispose(disposing);
    }

    private sealed class OffsetStream(SequentialPackReaderStream owner, long position) : Stream
    {
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => position; set => throw new NotSupportedException(); }

        public override int Read(Span<byte> buffer)
        {
            int read = owner.ReadAt(position, buffer[..Math.Min(buffer.Length, 8192)]);
            position += read;
            return read;
        }

        public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
