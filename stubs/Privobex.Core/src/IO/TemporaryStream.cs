// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>
/// A read/write stream that stays in memory while small and moves to a temporary file (deleted
/// on dispose) once it grows past a threshold.
/// </summary>
public sealed class TemporaryStream : Stream
{
    private const long DefaultThreshold = 10 * 1024 * 1024;
    private readonly long threshold;
    private Stream inner;
    private string fileName;

    public TemporaryStream() : this(DefaultThreshold)
    {
    }

    private TemporaryStream(long threshold)
    {
        this.threshold = threshold;
        this.inner = new MemoryStream();
    }

    /// <summary>A stream for about <paramref name="expectedSize"/> bytes: on disk from the start when that is past the threshold.</summary>
    public static TemporaryStream Create(long expectedSize)
    {
        var s = new TemporaryStream(DefaultThreshold);
        if (expectedSize > DefaultThreshold)
            s.MoveToFile();
        return s;
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => this.Inner.Length;

    public override long Position
    {
        get => this.Inner.Position;
        set => this.Inner.Position = value;
    }

    private Stream Inner => this.inner ?? throw new ObjectDisposedException(nameof(TemporaryStream));

    public override void Flush() => this.Inner.Flush();
    public override int Read(byte[] buffer, int offset, int count) => this.Inner.Read(buffer, offset, count);
    public override long Seek(long offset, SeekOrigin origin) => this.Inner.Seek(offset, origin);

    public override void SetLength(long value)
    {
        this.EnsureCapacity(value);
        this.Inner.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        this.EnsureCapacity(this.Inner.Position + count);
        this.Inner.Write(buffer, offset, count);
    }

    public override void WriteByte(byte value)
    {
        this.EnsureCapacity(this.Inner.Position + 1);
        this.Inner.WriteByte(value);
    }

    private void EnsureCapacity(long length)
    {
        if (this.fileName == null && length > this.threshold)
            this.MoveToFile();
    }

    private void MoveToFile()
    {
        var name = Path.Combine(Path.GetTempPath(), "tmp-" + Guid.NewGuid().ToString("N"));
        var file = new FileStream(name, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        var position = this.inner.Position;
        this.inner.Position = 0;
        this.inner.CopyTo(file);
        file.Position = position;
        this.inner.Dispose();
        this.inner = file;
        this.fileName = name;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.inner?.Dispose();
            this.inner = null;
            if (this.fileName != null)
            {
                try
                {
                    File.Delete(this.fileName);
                }
                catch (IOException)
                {
                }
                this.fileName = null;
            }
        }
        base.Dispose(disposing);
    }
}
