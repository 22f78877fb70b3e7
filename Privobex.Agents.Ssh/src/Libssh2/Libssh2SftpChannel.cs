/*
 * Runs SFTP operations on a native libssh2 SFTP handle. Each operation copies its paths into
 * pinned UTF-8 buffers and runs the native call through the owning session's InvokeAsync or
 * InvokeHandleAsync, passing this channel's cancellation token. SFTP status code 2 (no such file)
 * becomes a .NET not-found exception, or counts as success for deletes. Attribute structures are
 * read and written through pinned byte arrays sized for either the Linux or the general struct
 * layout. Streams opened here are kept in a locked list, so disposing the channel disposes them,
 * cancels pending calls and then shuts down the native SFTP handle.
 */
using System.Runtime.InteropServices;
using System.Text;
using static Privobex.Agents.Ssh.Libssh2.NativeMethods;

namespace Privobex.Agents.Ssh.Libssh2;

internal sealed class Libssh2SftpChannel : SftpChannel
{
    /// <summary>
    /// Native libssh2 SFTP handle; it is passed as the last argument to every session invocation
    /// and shut down in Dispose.
    /// </summary>
    internal nint sftp;
    internal Libssh2Session session;
    /// <summary>
    /// Streams returned by OpenAsync; access goes through a lock on the list itself, which Dispose
    /// also takes to snapshot it.
    /// </summary>
    internal List<SftpStream> streams = [];
    private bool disposed;
    /// <summary>
    /// Its token goes to every native invocation so that Dispose can cancel calls still in flight;
    /// the finalizer path never cancels it.
    /// </summary>
    private readonly CancellationTokenSource disposer = new();

    internal Libssh2SftpChannel(nint sftp, Libssh2Session session)
    {
        this.sftp = sftp;
        this.session = session;
    }

    /// <summary>
    /// The finalizer path skips disposing streams and cancelling the token but still shuts down the
    /// native SFTP handle.
    /// </summary>
    ~Libssh2SftpChannel() => this.Dispose(false);

    public override async Task<Stream> OpenAsync(
        string fileName,
        FileAccess fileAccess,
        FileMode fileMode,
        PosixFileMode permissions)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(fileName);

        // An unsupported FileMode throws ArgumentException here, before anything is marshaled or
        // sent.
        var flags = Convert(fileAccess, fileMode);
        // The using declaration keeps the pinned name alive across the await until the native open
        // has finished.
        using var marshaledFileName = new MarshaledString(fileName);

        // The final argument 0 requests a file open, unlike the LIBSSH2_SFTP_OPENDIR open type in
        // ListDirectoryAsync; the returned handle becomes the stream's native handle.
        nint ptr = await this.session
            .InvokeHandleAsync(
                () => NativeMethods.libssh2_sftp_open_ex(
                    this.sftp,
                    marshaledFileName.Pointer,
                    marshaledFileName.Length,
                    flags,
                    permissions.OctalValue,
                    0),
                this.disposer.Token,
                this.sftp)
            .ConfigureAwait(false);

        var stream = new SftpStream(ptr, flags, this);
        // Same lock Dispose uses, so a stream added during disposal is either in the snapshot or
        // added before it.
        lock (this.streams)
        {
            this.streams.Add(stream);
        }

        return stream;
    }

    public override async Task<IList<SftpFileInfo>> ListDirectoryAsync(string directoryName)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(directoryName);

        var dirList = new List<SftpFileInfo>();
        using var marshaledDirectoryName = new MarshaledString(directoryName);

        nint ptr;
        try
        {
            // Directories are opened with the same native call, using open type
            // LIBSSH2_SFTP_OPENDIR, read access and mode 0.
            ptr = await this.session
                .InvokeHandleAsync(
                    () => NativeMethods.libssh2_sftp_open_ex(
                        this.sftp,
                        marshaledDirectoryName.Pointer,
                        marshaledDirectoryName.Length,
                        SftpFxf.Read,
                        0,
                        NativeMethods.LIBSSH2_SFTP_OPENDIR),
                    this.disposer.Token,
                    this.sftp)
                .ConfigureAwait(false);
        }
        catch (SftpException ex) when (ex.SftpErrorCode == 2)
        {
            // Keeps the server's message and the original exception as the inner exception.
            throw new DirectoryNotFoundException(ex.Message, ex);
        }

        try
        {
            // The name and long-listing buffers are 1024 bytes each and are reused for every
            // entry.
            var buffer = new byte[1024];
            var longentry = new byte[1024];
            // The attribute buffer is sized for this platform's struct layout so the pointer cast
            // below reads a whole struct.
            int size = OperatingSystem.IsLinux()
                ? Marshal.SizeOf(typeof(SFTP_ATTRIBUTES_LINUX))
                : Marshal.SizeOf(typeof(SFTP_ATTRIBUTES));
            var bytes = new byte[size];

            // Each pass reads one directory entry and the loop ends only when readdir returns zero
            // or less.
            while (true)
            {
                // The three arrays stay pinned only for one native call and are freed in nested
                // finally blocks, so an exception at any depth releases every pin already taken;
                // the addresses are fetched again on each pass.
                var bytesHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try
                {
                    var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    try
                    {
                        var longentryHandle = GCHandle.Alloc(longentry, GCHandleType.Pinned);
                        try
                        {
                            int nameLength = await this.session
                                .InvokeAsync(
                                    () => NativeMethods.libssh2_sftp_readdir_ex(
                                        ptr,
                                        bufferHandle.AddrOfPinnedObject(),
                                        (nint)buffer.Length, // net48: nint has no constructor
                                        longentryHandle.AddrOfPinnedObject(),
                                        (nint)longentry.Length, // net48: nint has no constructor
                                        bytesHandle.AddrOfPinnedObject()),
                                    this.disposer.Token,
                                    this.sftp)
                                .ConfigureAwait(false);

                            // A result of zero or below ends the listing.
                            if (nameLength <= 0)
                                break;

                            // Only the first nameLength bytes are decoded because the buffer still
                            // holds bytes from earlier, longer names.
                            string entryName = Encoding.UTF8.GetString(buffer, 0, nameLength);
                            // Self and parent entries are skipped; for example, listing "/a" that
                            // returns ".", "..", "b" yields one entry, built from
                            // CombinePath("/a", "b").
                            if (entryName != "." && entryName != "..")
                            {
                                string combined = CombinePath(directoryName, entryName);
                                if (OperatingSystem.IsLinux())
                                {
                                    unsafe
                                    {
                                        // On Linux the native layout differs, so the struct is
                                        // read in that layout and converted by an explicit cast.
                                        var attrs = *(SFTP_ATTRIBUTES_LINUX*)bytesHandle.AddrOfPinnedObject();
                                        dirList.Add(new SftpFileInfo(combined, (SFTP_ATTRIBUTES)attrs));
                                    }
                                }
                                else
                                {
                                    unsafe
                                    {
                                        var attrs = *(SFTP_ATTRIBUTES*)bytesHandle.AddrOfPinnedObject();
                                        dirList.Add(new SftpFileInfo(combined, attrs));
                                    }
                                }
                            }
                        }
                        finally
                        {
                            longentryHandle.Free();
                        }
                    }
                    finally
                    {
                        bufferHandle.Free();
                    }
                }
                finally
                {
                    bytesHandle.Free();
                }
            }
        }
        finally
        {
            // The directory handle is closed even when a read or cast throws; its return value is
            // ignored.
            NativeMethods.libssh2_sftp_close_handle(ptr);
        }

        return dirList;
    }

    public override async Task DeleteFileAsync(string fileName)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        using var marshaledFileName = new MarshaledString(fileName);
        try
        {
            await this.session
                .InvokeAsync(
                    () => NativeMethods.libssh2_sftp_unlink_ex(
                        this.sftp,
                        marshaledFileName.Pointer,
                        marshaledFileName.Length),
                    this.disposer.Token,
                    this.sftp)
                .ConfigureAwait(false);
        }
        catch (SftpException ex) when (ex.SftpErrorCode == 2)
        {
            // file not found; success
        }
    }

    public override async Task CreateDirectoryAsync(string path, PosixFileMode mode)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(path);

        // As the SSH.NET channel does: an existing directory is kept and missing parents are created
        // (callers such as FileCopyBatchAsync create the same directory more than once).
        try { if ((await this.GetFileInfoAsync(path).ConfigureAwait(false)).IsDirectory) return; } catch (FileNotFoundException) { if (GetParentDirectory(path) is string parent) await this.CreateDirectoryAsync(parent, mode).ConfigureAwait(false); }

        using var marshaledPath = new MarshaledString(path);
        // The mode's octal value is passed as the new directory's permissions.
        await this.session
            .InvokeAsync(
                () => NativeMethods.libssh2_sftp_mkdir_ex(
                    this.sftp,
                    marshaledPath.Pointer,
                    marshaledPath.Length,
                    mode.OctalValue),
                this.disposer.Token,
                this.sftp)
            .ConfigureAwait(false);
    }

    public override async Task DeleteDirectoryAsync(string path)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(path);

        using var marshaledPath = new MarshaledString(path);
        try
        {
            await this.session
                .InvokeAsync(
                    () => NativeMethods.libssh2_sftp_rmdir_ex(
                        this.sftp,
                        marshaledPath.Pointer,
                        marshaledPath.Length),
                    this.disposer.Token,
                    this.sftp)
                .ConfigureAwait(false);
        }
        catch (SftpException ex) when (ex.SftpErrorCode == 2)
        {
            // an attempt to delete a directory that does not exist is a success
        }
    }

    public override async Task RenameAsync(string sourceFileName, string targetFileName, bool overwrite)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(sourceFileName);
        ArgumentException.ThrowIfNullOrEmpty(targetFileName);

        // With overwrite set, any existing target is deleted first and every failure is swallowed;
        // the overwrite flag is also passed to the native rename.
        if (overwrite)
        {
            try
            {
                SftpFileInfo fi = await this.GetFileInfoAsync(targetFileName).ConfigureAwait(false);
                if (fi != null)
                {
                    // A directory target goes through rmdir and a file target through unlink,
                    // because the two need different calls.
                    if (fi.IsDirectory)
                        await this.DeleteDirectoryAsync(targetFileName).ConfigureAwait(false);
                    else
                        await this.DeleteFileAsync(targetFileName).ConfigureAwait(false);
                }
            }
            catch
            {
                // ignore failures deleting before rename
            }
        }

        using var source = new MarshaledString(sourceFileName);
        using var dest = new MarshaledString(targetFileName);

        // LIBSSH2_SFTP_RENAME_OVERWRITE is set only when overwrite is true; otherwise the flags
        // are 0.
        await this.session
            .InvokeAsync(
                () => NativeMethods.libssh2_sftp_rename_ex(
                    this.sftp,
                    source.Pointer,
                    source.Length,
                    dest.Pointer,
                    dest.Length,
                    overwrite ? NativeMethods.LIBSSH2_SFTP_RENAME_OVERWRITE : 0),
                this.disposer.Token,
                this.sftp)
            .ConfigureAwait(false);
    }

    public override async Task<SftpFileInfo> GetFileInfoAsync(string path)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The array is zero-initialized and sized for this platform's attribute layout.
        byte[] bytes = new byte[OperatingSystem.IsLinux()
            ? Marshal.SizeOf(typeof(SFTP_ATTRIBUTES_LINUX))
            : Marshal.SizeOf(typeof(SFTP_ATTRIBUTES))];

        using var marshaledPath = new MarshaledString(path);
        // The array stays pinned across the await so that the native stat writes to a fixed
        // address; the handle is freed in finally.
        var attrsHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            // LIBSSH2_SFTP_STAT rather than LSTAT, so a symbolic link reports its target's
            // attributes.
            await this.session
                .InvokeAsync(
                    () => NativeMethods.libssh2_sftp_stat_ex(
                        this.sftp,
                        marshaledPath.Pointer,
                        marshaledPath.Length,
                        NativeMethods.LIBSSH2_SFTP_STAT,
                        attrsHandle.AddrOfPinnedObject()),
                    this.disposer.Token,
                    this.sftp)
                .ConfigureAwait(false);

            // The Linux layout is read and converted by cast; other platforms read SFTP_ATTRIBUTES
            // directly.
            if (OperatingSystem.IsLinux())
            {
                unsafe
                {
                    return new SftpFileInfo(
                        path,
                        (SFTP_ATTRIBUTES)(*(SFTP_ATTRIBUTES_LINUX*)attrsHandle.AddrOfPinnedObject()));
                }
            }

            unsafe
            {
                return new SftpFileInfo(path, *(SFTP_ATTRIBUTES*)attrsHandle.AddrOfPinnedObject());
            }
        }
        catch (SftpException ex) when (ex.SftpErrorCode == 2)
        {
            // Thrown without a message; CreateDirectoryAsync catches this type to detect a missing
            // path.
            throw new FileNotFoundException();
        }
        finally
        {
            attrsHandle.Free();
        }
    }

    public override async Task SetFileInfoAsync(string path, DateTime? modifiedTime, PosixFileMode? mode)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        ArgumentException.ThrowIfNullOrEmpty(path);
        // With neither value requested, it returns without any native call.
        if (!modifiedTime.HasValue && !mode.HasValue)
            return;

        // The fresh array starts with all flags cleared, so the server applies only the fields
        // whose flag bits are set below.
        byte[] bytes = new byte[OperatingSystem.IsLinux()
            ? Marshal.SizeOf(typeof(SFTP_ATTRIBUTES_LINUX))
            : Marshal.SizeOf(typeof(SFTP_ATTRIBUTES))];

        using var marshaledPath = new MarshaledString(path);
        var attrsHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            unsafe
            {
                nint ptr = attrsHandle.AddrOfPinnedObject();
                if (OperatingSystem.IsLinux())
                {
                    var pAttrs = (SFTP_ATTRIBUTES_LINUX*)ptr.ToPointer();
                    if (modifiedTime.HasValue)
                    {
                        // ACMODTIME covers both access and modification time, so atime is given
                        // the same value as mtime.
                        pAttrs->flags |= NativeMethods.LIBSSH2_SFTP_ATTR_ACMODTIME;
                        int unix = SftpFileInfo.ToUnixTime(modifiedTime.Value);
                        pAttrs->mtime = pAttrs->atime = (uint)unix;
                    }
                    if (mode.HasValue)
                    {
                        // The permissions field only counts when the PERMISSIONS flag bit is set
                        // alongside it.
                        pAttrs->flags |= NativeMethods.LIBSSH2_SFTP_ATTR_PERMISSIONS;
                        pAttrs->permissions = (uint)mode.Value.OctalValue;
                    }
                }
                else
                {
                    var pAttrs = (SFTP_ATTRIBUTES*)ptr.ToPointer();
                    if (modifiedTime.HasValue)
                    {
                        pAttrs->flags |= NativeMethods.LIBSSH2_SFTP_ATTR_ACMODTIME;
                        int unix = SftpFileInfo.ToUnixTime(modifiedTime.Value);
                        pAttrs->mtime = pAttrs->atime = (uint)unix;
                    }
                    if (mode.HasValue)
                    {
                        pAttrs->flags |= NativeMethods.LIBSSH2_SFTP_ATTR_PERMISSIONS;
                        pAttrs->permissions = (uint)mode.Value.OctalValue;
                    }
                }
            }

            try
            {
                // The same stat_ex call with LIBSSH2_SFTP_SETSTAT writes the prepared attributes
                // instead of reading them.
                await this.session
                    .InvokeAsync(
                        () => NativeMethods.libssh2_sftp_stat_ex(
                            this.sftp,
                            marshaledPath.Pointer,
                            marshaledPath.Length,
                            NativeMethods.LIBSSH2_SFTP_SETSTAT,
                            attrsHandle.AddrOfPinnedObject()),
                        this.disposer.Token,
                        this.sftp)
                    .ConfigureAwait(false);
            }
            catch (SftpException ex) when (ex.SftpErrorCode == 2)
            {
                // As in GetFileInfoAsync, status 2 becomes FileNotFoundException.
                throw new FileNotFoundException();
            }
        }
        finally
        {
            attrsHandle.Free();
        }
    }

    /// <summary>
    /// Explicit disposal takes the managed path, then suppresses the finalizer so the native
    /// shutdown runs once.
    /// </summary>
    internal void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Order on the managed path: snapshot the streams under the lock, dispose them outside it,
    /// cancel pending invocations, then shut down the native handle.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
            return;

        if (disposing)
        {
            // Streams are disposed from a copy so the list is not iterated while it may change.
            SftpStream[] copy;
            lock (this.streams)
                copy = this.streams.ToArray();
            foreach (var stream in copy)
            {
                // Each stream's exceptions are swallowed so that one failure does not stop the
                // rest from being disposed.
                try { stream?.Dispose(); }
                catch { }
            }
            this.streams.Clear();
            // Cancelling before the token source is disposed lets calls still awaiting native work
            // observe the cancellation.
            this.disposer.Cancel();
            this.disposer.Dispose();
        }

        // It runs on both paths with a default token, because the disposer may already be disposed
        // here.
        this.session.Invoke(() => NativeMethods.libssh2_sftp_shutdown(this.sftp), default, this.sftp);
        this.disposed = true;
    }

    /// <summary>
    /// Builds libssh2 open flags from access bits plus a mode-specific set; for example, ReadWrite
    /// with Create gives Read | Write | Create | Truncate, while FileMode.Truncate reaches the
    /// default arm and throws.
    /// </summary>
    private static SftpFxf Convert(FileAccess access, FileMode mode)
    {
        var flags = SftpFxf.Clear;
        if ((access & FileAccess.Read) != 0)
            flags |= SftpFxf.Read;
        if ((access & FileAccess.Write) != 0)
            flags |= SftpFxf.Write;

        flags |= mode switch
        {
            FileMode.Open => SftpFxf.Exists,
            FileMode.Append => SftpFxf.Append | SftpFxf.Create,
            FileMode.CreateNew => SftpFxf.Create | SftpFxf.Exists, // exclusive: fails if the file exists
            FileMode.Create => SftpFxf.Create | SftpFxf.Truncate,
            FileMode.OpenOrCreate => SftpFxf.Create,
            _ => throw new ArgumentException("Invalid file mode."),
        };

        return flags;
    }
}
