// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>
/// A read/write stream kept in memory while small and moved to a temporary file (deleted on close)
/// once it grows past a threshold.
/// </summary>
public sealed class TemporaryStream : Stream
{
    private const long MemoryLimit = 4 * 1024 * 1024;
    private Stream inner = new MemoryStream();
    private bool onDisk;

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => this.inner.Length;
    public override long Position { get => this.inner.Position; set => this.inner.Position = value; }

    public override int Read(byte[] buffer, int offset, int count) => this.inner.Read(buffer, offset, count);
    public override void Write(byte[] buffer, int offset, int count)
    {
        this.EnsureCapacity(this.inner.Position + count);
        this.inner.Write(buffer, offset, count);
    }
    public override long Seek(long offset, SeekOrigin origin) => this.inner.Seek(offset, origin);
    public override void SetLength(long value)
    {
        this.EnsureCapacity(value);
        this.inner.SetLength(value);
    }
    public override void Flush() => this.inner.Flush();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            this.inner.Dispose();
        base.Dispose(disposing);
    }

    private void EnsureCapacity(long length)
    {
        if (this.onDisk || length <= MemoryLimit)
            return;

        var file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
        var position = this.inner.Position;
        this.inner.Position = 0;
        this.inner.CopyTo(file);
        file.Position = position;
        this.inner.Dispose();
        this.inner = file;
        this.onDisk = true;
    }
}
