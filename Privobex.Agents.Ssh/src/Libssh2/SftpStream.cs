/*
 * Presents an open libssh2 SFTP file handle as a .NET Stream, with CanRead and CanWrite taken from
 * the flags the handle was opened with. Reads, writes, stat calls and the close go through the
 * owning channel's session Invoke or InvokeAsync, together with the channel's SFTP pointer.
 * Position is read and set with libssh2 tell and seek directly on the handle. Managed buffers are
 * pinned for the duration of each native call, and write methods loop until the whole range has
 * been sent. Disposal unregisters the stream from the channel's streams collection, cancels this
 * stream's token source and then closes the native handle.
 */
using System.Buffers;
using System.Runtime.InteropServices;

namespace Privobex.Agents.Ssh.Libssh2;

/// <inheritdoc/>
/// <remarks>
/// <para>
/// Initializes a new instance of the <see cref="SftpStream"/> class.
/// </para>
/// </remarks>
/// <param name="handle">A pointer to an opened SFTP file or directory handle.</param>
/// <param name="fxf">Flags indicating how this <paramref name="handle" /> was opened.</param>
/// <param name="sftpChannel">The SFTP channel.</param>
internal sealed class SftpStream(nint handle, Libssh2.NativeMethods.SftpFxf fxf, Libssh2SftpChannel sftpChannel) : Stream
{
    /// <summary>
    /// Native SFTP handle passed to every libssh2 call in this class; it is closed only by Dispose
    /// or DisposeAsync.
    /// </summary>
    private readonly nint handle = handle;
    private readonly Libssh2SftpChannel sftpChannel = sftpChannel;
    private readonly Libssh2.NativeMethods.SftpFxf fxf = fxf;
    /// <summary>
    /// Cancelled at disposal; its token is passed to the session calls for stat, read, write and
    /// SetLength, and is linked into the async ones.
    /// </summary>
    private readonly CancellationTokenSource disposer = new();

    /// <summary>
    /// Set only after the close has been issued, or without a close on the Dispose(false) path;
    /// every public member checks it first.
    /// </summary>
    private bool disposed;

    /// <inheritdoc/>
    public override bool CanRead => this.fxf.HasFlag(Libssh2.NativeMethods.SftpFxf.Read);

    /// <inheritdoc/>
    public override bool CanWrite => this.fxf.HasFlag(Libssh2.NativeMethods.SftpFxf.Write);

    /// <inheritdoc/>
    public override bool CanSeek => true;

    /// <inheritdoc/>
    public override unsafe long Length
    {
        get
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            // Picks the Linux or the general attributes struct before the stat call; both expose
            // filesize, which is the value returned.
            if (OperatingSystem.IsLinux())
            {
                Libssh2.NativeMethods.SFTP_ATTRIBUTES_LINUX attrs = default;
                // The struct is a stack local, so its address stays valid only while this getter
                // is running the synchronous Invoke.
                var attrsPtr = (nint)(&attrs);
                this.Session.Invoke(() => Libssh2.NativeMethods.libssh2_sftp_fstat_ex(this.handle, attrsPtr, Libssh2.NativeMethods.FsStat.GetStat), this.disposer.Token, this.Sftp);

                return attrs.filesize;
            }
            else
            {
                Libssh2.NativeMethods.SFTP_ATTRIBUTES attrs = default;
                var attrsPtr = (nint)(&attrs);
                this.Session.Invoke(() => Libssh2.NativeMethods.libssh2_sftp_fstat_ex(this.handle, attrsPtr, Libssh2.NativeMethods.FsStat.GetStat), this.disposer.Token, this.Sftp);

                return attrs.filesize;
            }
        }
    }

    /// <inheritdoc/>
    public override long Position
    {
        get
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            // Asks libssh2 for the handle's current offset instead of keeping a managed copy, so
            // Seek and the read and write calls share one position.
            return Libssh2.NativeMethods.libssh2_sftp_tell64(this.handle);
        }
        set
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            Libssh2.NativeMethods.libssh2_sftp_seek64(this.handle, value);
        }
    }

    private nint Sftp => this.sftpChannel.sftp;

    private Libssh2Session Session => this.sftpChannel.session;

    /// <inheritdoc/>
    public override void Flush()
    {
        // Reads and writes go straight to the native handle through the session, so Flush only
        // checks for disposal.
        ObjectDisposedException.ThrowIf(this.disposed, this);
    }

    /// <inheritdoc/>
    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        CheckArguments(buffer, offset, count);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (count == 0)
            return 0;

        // Linking the caller's token with the disposer lets either a caller cancellation or
        // disposal of the stream cancel the pending read.
        using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.disposer.Token);

        // Pinning keeps the array from moving while native code writes into it; the address passed
        // is the pinned base plus offset.
        var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            var bytesRead = await this.Session.InvokeAsync(
                () => Libssh2.NativeMethods.libssh2_sftp_read(this.handle, nint.Add(bufferHandle.AddrOfPinnedObject(), offset), count),
                combinedTokenSource.Token,
                this.Sftp
            ).ConfigureAwait(false);

            // The result is one native read, so it may be fewer than count bytes, as Stream.Read
            // allows.
            return (int)bytesRead;
        }
        finally
        {
            bufferHandle.Free();
        }
    }

    /// <inheritdoc/>
    public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        CheckArguments(buffer, offset, count);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (count == 0)
            return;

        using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.disposer.Token);

        var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            var bytesWritten = 0;
            // The loop repeats until count bytes are accepted, advancing the pointer by what is
            // already written; for example, count 10 with a first write of 4 sends the next call
            // at offset+4 for 6 bytes.
            while (bytesWritten < count)
            {
                var thisWriteCount = await this.Session.InvokeAsync(
                    () => Libssh2.NativeMethods.libssh2_sftp_write(this.handle, nint.Add(bufferHandle.AddrOfPinnedObject(), offset + bytesWritten), count - bytesWritten),
                    combinedTokenSource.Token,
                    this.Sftp
                ).ConfigureAwait(false);

                bytesWritten += (int)thisWriteCount;
            }
        }
        finally
        {
            bufferHandle.Free();
        }
    }

    /// <inheritdoc/>
    public override int Read(byte[] buffer, int offset, int count)
    {
        CheckArguments(buffer, offset, count);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (count == 0)
            return 0;

        // The buffer is pinned for the synchronous native read and released in finally even if the
        // call throws.
        var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            var bytesRead = this.Session.Invoke(
                () => Libssh2.NativeMethods.libssh2_sftp_read(this.handle, nint.Add(bufferHandle.AddrOfPinnedObject(), offset), count),
                this.disposer.Token,
                this.Sftp
            );

            return (int)bytesRead;
        }
        finally
        {
            bufferHandle.Free();
        }
    }

    /// <inheritdoc/>
    public override unsafe int ReadByte()
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        byte read;
        // Calls libssh2 directly on a one-byte stack local, without going through the session.
        var result = (int)Libssh2.NativeMethods.libssh2_sftp_read(this.handle, (nint)(&read), 1);
        // 1 returns the byte; the Again code falls back to Stream.ReadByte, which reads through
        // Read with a one-byte array; any other result returns -1, as at end of stream.
        return result switch
        {
            1 => read,
            (int)Libssh2.NativeMethods.LibSsh2ErrorCodes.Again => base.ReadByte(),
            _ => -1
        };
    }

    /// <inheritdoc/>
    public override void Write(byte[] buffer, int offset, int count)
    {
        CheckArguments(buffer, offset, count);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (count == 0)
            return;

        var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            var bytesWritten = 0;
            while (bytesWritten < count)
            {
                var writeResult = this.Session.Invoke(
                    () => Libssh2.NativeMethods.libssh2_sftp_write(this.handle, nint.Add(bufferHandle.AddrOfPinnedObject(), offset + bytesWritten), count - bytesWritten),
                    this.disposer.Token,
                    this.Sftp
                );

                bytesWritten += (int)writeResult;
            }
        }
        finally
        {
            bufferHandle.Free();
        }
    }

    /// <inheritdoc/>
    public override unsafe void WriteByte(byte value)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        var written = Libssh2.NativeMethods.libssh2_sftp_write(this.handle, (nint)(&value), 1);
        // Any result other than 1 retries through Stream.WriteByte, which routes the byte through
        // Write and its loop.
        if (written != 1)
            base.WriteByte(value);
    }

    /// <inheritdoc/>
    public override long Seek(long offset, SeekOrigin origin)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        switch (origin)
        {
            case SeekOrigin.Begin:
                this.Position = offset;
                break;

            case SeekOrigin.Current:
                // Reads the current offset through tell, then seeks to the sum; for example,
                // position 40 with offset -15 goes to 25.
                this.Position += offset;
                break;

            case SeekOrigin.End:
                // Length issues a stat round trip; for a length of 100 and offset -10 the new
                // position is 90.
                this.Position = this.Length + offset;
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(origin));
        }

        // Returns the offset re-read from libssh2 rather than the value just computed.
        return this.Position;
    }

    /// <inheritdoc/>
    public override unsafe void SetLength(long value)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(value);
        ObjectDisposedException.ThrowIf(this.disposed, this);

        if (OperatingSystem.IsLinux())
        {
            // Only the Size flag is set, so the SetStat call applies filesize and leaves the other
            // attributes unset.
            Libssh2.NativeMethods.SFTP_ATTRIBUTES_LINUX linuxAttrs = new()
            {
                flags = (uint)Libssh2.NativeMethods.FileFlag.Size,
                filesize = value
            };
            var linuxAttrsPtr = (nint)(&linuxAttrs);
            this.Session.Invoke(() => Libssh2.NativeMethods.libssh2_sftp_fstat_ex(this.handle, linuxAttrsPtr, Libssh2.NativeMethods.FsStat.SetStat), this.disposer.Token, this.Sftp);
            return;
        }

        Libssh2.NativeMethods.SFTP_ATTRIBUTES attrs = new()
        {
            flags = (uint)Libssh2.NativeMethods.FileFlag.Size,
            filesize = value
        };
        var attrsPtr = (nint)(&attrs);
        this.Session.Invoke(() => Libssh2.NativeMethods.libssh2_sftp_fstat_ex(this.handle, attrsPtr, Libssh2.NativeMethods.FsStat.SetStat), this.disposer.Token, this.Sftp);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync() // net48: Stream and TextWriter have no DisposeAsync to override
    {
        if (!this.disposed)
        {
            // The channel's streams collection is both the lock object and the list, here and in
            // Dispose, so removal cannot interleave with other holders of that lock.
            lock (this.sftpChannel!.streams)
            {
                this.sftpChannel.streams.Remove(this);
            }

            // Cancelling first stops pending reads and writes that carry the linked token before
            // the handle is closed.
            this.disposer.Cancel();
            // The close passes CancellationToken.None because the disposer token was just
            // cancelled and must not cancel the close.
            await this.Session.InvokeAsync(
                () => Libssh2.NativeMethods.libssh2_sftp_close_handle(this.handle),
                CancellationToken.None,
                this.Sftp
            ).ConfigureAwait(false);

            this.disposed = true;
        }
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            // When disposing is false, the stream is only marked disposed and the native handle is
            // not closed here.
            if (disposing)
            {
                lock (this.sftpChannel!.streams)
                {
                    this.sftpChannel.streams.Remove(this);
                }

                this.disposer.Cancel();
                // This is the synchronous counterpart of DisposeAsync: the same unregister, cancel
                // and close sequence, blocking until the close returns.
                this.Session.Invoke(() => Libssh2.NativeMethods.libssh2_sftp_close_handle(this.handle), CancellationToken.None, this.Sftp);
            }

            this.disposed = true;
        }

        base.Dispose(disposing);
    }

    private static void CheckArguments(byte[] buffer, int offset, int count)
    {
        ArgumentNullException.ThrowIfNull(buffer);
        // An offset equal to the buffer length is allowed, so an empty range at the end passes
        // when count is 0.
        if (offset < 0 || offset > buffer.Length)
            throw new ArgumentOutOfRangeException(nameof(buffer));
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        // For example, a buffer of 8 with offset 6 and count 3 gives 9, which exceeds 8 and
        // throws.
        if (offset + count > buffer.Length)
            throw new ArgumentException("The size of offset + count exceeds the buffer length.");
    }
}
