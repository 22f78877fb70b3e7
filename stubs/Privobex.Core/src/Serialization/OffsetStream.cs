// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>A read-only view of a seekable stream that starts at a given offset.</summary>
public sealed class OffsetStream : Stream
{
    private readonly Stream inner;
    private readonly long offset;

    public OffsetStream(Stream inner, long offset)
    {
        this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        this.offset = offset;
        this.inner.Position = offset;
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => false;
    public override long Length => this.inner.Length - this.offset;
    public override long Position
    {
        get => this.inner.Position - this.offset;
        set => this.inner.Position = value + this.offset;
    }

    public override int Read(byte[] buffer, int offset, int count) => this.inner.Read(buffer, offset, count);
    public override int ReadByte() => this.inner.ReadByte();
    public override long Seek(long offset, SeekOrigin origin)
    {
        this.Position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => this.Position + offset,
            _ => this.Length + offset
        };
        return this.Position;
    }
    public override void Flush() { }
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
