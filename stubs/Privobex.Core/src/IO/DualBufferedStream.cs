// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>
/// Buffers reads and writes of a network stream separately, so one thread can read while another
/// writes; written data goes out on Flush.
/// </summary>
public sealed class DualBufferedStream : Stream
{
    private readonly Stream inner;
    private readonly byte[] readBuffer = new byte[8192];
    private int readOffset;
    private int readCount;
    private readonly MemoryStream writeBuffer = new();

    public DualBufferedStream(Stream inner)
    {
        this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (this.readOffset == this.readCount)
        {
            if (count >= this.readBuffer.Length)
                return this.inner.Read(buffer, offset, count);
            this.readCount = this.inner.Read(this.readBuffer, 0, this.readBuffer.Length);
            this.readOffset = 0;
            if (this.readCount == 0)
                return 0;
        }
        return this.TakeBuffered(buffer, offset, count);
    }
    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        if (this.readOffset == this.readCount)
        {
            if (count >= this.readBuffer.Length)
                return await this.inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
            this.readCount = await this.inner.ReadAsync(this.readBuffer, 0, this.readBuffer.Length, cancellationToken).ConfigureAwait(false);
            this.readOffset = 0;
            if (this.readCount == 0)
                return 0;
        }
        return this.TakeBuffered(buffer, offset, count);
    }
    public override void Write(byte[] buffer, int offset, int count)
    {
        lock (this.writeBuffer)
            this.writeBuffer.Write(buffer, offset, count);
    }
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        this.Write(buffer, offset, count);
        return Task.CompletedTask;
    }
    public override void Flush()
    {
        lock (this.writeBuffer)
        {
            if (this.writeBuffer.Length > 0)
            {
                this.inner.Write(this.writeBuffer.GetBuffer(), 0, (int)this.writeBuffer.Length);
                this.writeBuffer.SetLength(0);
            }
        }
        this.inner.Flush();
    }
    public override async Task FlushAsync(CancellationToken cancellationToken)
    {
        byte[] data;
        lock (this.writeBuffer)
        {
            data = this.writeBuffer.ToArray();
            this.writeBuffer.SetLength(0);
        }
        if (data.Length > 0)
            await this.inner.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
        await this.inner.FlushAsync(cancellationToken).ConfigureAwait(false);
    }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.inner.Dispose();
        base.Dispose(disposing);
    }

    private int TakeBuffered(byte[] buffer, int offset, int count)
    {
        int n = Math.Min(count, this.readCount - this.readOffset);
        Buffer.BlockCopy(this.readBuffer, this.readOffset, buffer, offset, n);
        this.readOffset += n;
        return n;
    }
}
