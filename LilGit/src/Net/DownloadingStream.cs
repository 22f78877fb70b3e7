using System.Runtime.ExceptionServices;

namespace LilGit.Net;

/// <summary>
/// A stream over a file that is still being written: the download adds data as it arrives, and
/// reads past what has arrived wait until more is added or the download is marked complete.
/// A download marked complete with an error throws that error to reads past what arrived.
/// Length is the number of bytes received so far.
/// </summary>
internal sealed class DownloadingStream : Stream
{
    private readonly FileStream file;
    private readonly object sync = new();
    private long available;
    private long position;
    private bool complete;
    private Exception error;
    private bool disposed;

    private DownloadingStream(FileStream file) => this.file = file;

    public static DownloadingStream Create(string fileName, FileOptions options) =>
        new(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete, 81920, options));

    /// <summary>
    /// Appends received data. Data arriving after the stream was closed is dropped: its reader is
    /// gone.
    /// </summary>
    public void AddData(ReadOnlySpan<byte> data)
    {
        lock (sync)
        {
            if (disposed)
                return;

            file.Position = available;
            file.Write(data);
            available += data.Length;
            Monitor.PulseAll(sync);
        }
    }

    /// <summary>
    /// Marks the end of the download, so reads at the end return 0 instead of waiting, or throw
    /// the first error given when the download failed.
    /// </summary>
    public void MarkComplete(Exception error = null)
    {
        lock (sync)
        {
            complete = true;
            this.error ??= error;
            Monitor.PulseAll(sync);
        }
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => false;

    public override long Length
    {
        get
        {
            lock (sync)
                return available;
        }
    }

    public override long Position
    {
        get
        {
            lock (sync)
                return position;
        }
        set
        {
            ArgumentOutOfRangeException.ThrowIfNegative(value);
            lock (sync)
                position = value;
        }
    }

    public override int Read(Span<byte> buffer)
    {
        if (buffer.IsEmpty)
            return 0;

        lock (sync)
        {
            while (position >= available && !complete && !disposed)
                Monitor.Wait(sync);

            ObjectDisposedException.ThrowIf(disposed, this);
            if (position >= available && error is not null)
                ExceptionDispatchInfo.Throw(error);
            if (position >= available)
                return 0;

            file.Position = position;
            int read = file.Read(buffer[..(int)Math.Min(buffer.Length, available - position)]);
            position += read;
            return read;
        }
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override long Seek(long offset, SeekOrigin origin)
    {
        lock (sync)
        {
            Position = origin switch
            {
                SeekOrigin.Begin => offset,
                SeekOrigin.Current => position + offset,
                SeekOrigin.End => available + offset,
                _ => throw new ArgumentOutOfRangeException(nameof(origin))
            };
            return position;
        }
    }

    public override void Flush()
    {
    }

    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (sync)
            {
                if (!disposed)
                {
                    disposed = true;
                    file.Dispose();
                    Monitor.PulseAll(sync);
                }
            }
        }

        base.Dispose(disposing);
    }
}
