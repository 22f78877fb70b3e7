namespace LilGit.Pack;

/// <summary>
/// A read-only stream that yields a header followed by data, so the two can be hashed as one
/// preimage without copying them into a combined buffer.
/// </summary>
internal sealed class StreamWithHeader(ReadOnlyMemory<byte> header, ReadOnlyMemory<byte> data) : Stream
{
    private long position;

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => header.Length + data.Length;

    public override long Position
    {
        get => position;
        set => throw new NotSupportedException();
    }

    public override int Read(Span<byte> buffer)
    {
        int total = 0;
        while (!buffer.IsEmpty && position < Length)
        {
            // The header comes first; once its bytes are used up the position runs on into data.
            var source = position < header.Length
                ? header.Span[(int)position..]
                : data.Span[(int)(position - header.Length)..];
            int count = Math.Min(source.Length, buffer.Length);
            source[..count].CopyTo(buffer);
            buffer = buffer[count..];
            position += count;
            total += count;
        }

        return total;
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
