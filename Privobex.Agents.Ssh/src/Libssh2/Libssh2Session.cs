/*
 * Wraps a libssh2 SSH session over a TCP socket and lets callers connect, authenticate, run remote
 * commands and open an SFTP channel. The session is put in non-blocking mode, so every native call
 * goes through WithSocketAsync or WithSocket. These take the mutex, run the call, and on EAGAIN
 * wait on the socket in the direction libssh2 reports before retrying. Any other negative result
 * is turned into an SshException or SftpException by HandleError. ConnectAsync is the only way to
 * build an instance: it connects the socket, performs the handshake, checks the host key and
 * validates the credentials. Disposal releases the SFTP channel first, then disconnects, then
 * frees the native session.
 */
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Privobex.Agents.Ssh.Libssh2;
/// <summary>
/// Owns the native session pointer and the socket once ConnectAsync has returned, and releases both
/// on dispose or finalization.
/// </summary>
internal sealed class Libssh2Session : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Indexed by the SFTP status code that libssh2_sftp_last_error returns, so the order of
    /// entries must match those codes; HandleError bounds-checks the index before using it.
    /// </summary>
    private static readonly string[] SftpErrorCodes =
    [
         "success",
        "end of file",
        "no such file",
        "permission denied",
        "failure",
        "bad message",
        "no connection",
        "connection lost",
        "operation unsupported",
        "invalid handle",
        "no such path",
        "file already exists",
        "filesystem is read-only",
        "no filesystem",
        "no space remaining on filesystem",
        "storage quota exceeded",
        "unknown user or group",
        "file is locked by another process",
        "directory is not empty",
        "file is not a directory",
        "invalid filename",
        "too many links",
        "cannot delete file",
        "invalid parameter",
        "file is a directory",
        "byte range lock conflict",
        "byte range lock refused",
        "file is being deleted",
        "file is corrupt; a filesystem integrity check should be run",
        "could not set file owner",
        "could not set file group",
        "no matching byte range lock"
    ];
    /// <summary>
    /// Allows one native libssh2 call at a time on this session; it is released while waiting on
    /// the socket so that other callers can interleave their calls.
    /// </summary>
    private readonly SemaphoreSlim mutex = new(1, 1);
    /// <summary>
    /// Cancelled on dispose; commands link their tokens to it, and the SFTP channel and channel
    /// cleanup use its token.
    /// </summary>
    private readonly CancellationTokenSource disposer = new();
    /// <summary>
    /// Created on first access to Sftp and set to null once disposed, so Sftp returns null after
    /// disposal.
    /// </summary>
    private Lazy<Libssh2SftpChannel>? sftpChannel;
    /// <summary>
    /// Set only after a successful handshake and cleared by either disconnect method, so a
    /// disconnect message is sent at most once and never on a half-built session.
    /// </summary>
    private bool connected;
    private bool disposed;
    internal IntPtr session;
    internal Socket? socket;
    /// <summary>
    /// Private so that instances come only from ConnectAsync, which attaches the socket and
    /// authenticates.
    /// </summary>
    private Libssh2Session()
    {
        this.session = NativeMethods.libssh2_session_init_ex(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        // Non-blocking mode makes libssh2 return EAGAIN instead of blocking the thread; the
        // WithSocket loops depend on this to wait on the socket themselves.
        NativeMethods.libssh2_session_set_blocking(this.session, 0);
        this.sftpChannel = new Lazy<Libssh2SftpChannel>(CreateSftpChannel);
    }

    /// <summary>
    /// Runs only if Dispose was not called, and then frees just the native session, because managed
    /// members may already be finalized.
    /// </summary>
    ~Libssh2Session()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// Mirrors Dispose(true), but disconnects asynchronously; the steps run in the same order for
    /// the same reasons.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (!disposed)
        {
            // The channel is disposed only if it was ever created, so that disposal never triggers
            // the lazy SFTP initialization.
            if (sftpChannel?.IsValueCreated == true)
            {
                sftpChannel.Value.Dispose();
                sftpChannel = null;
            }

            // Cancelling first makes pending command reads and SFTP operations stop before the
            // session they use is freed.
            this.disposer.Cancel();
            this.disposer.Dispose();

            try
            {
                // DisconnectAsync passes a default token, so the already-cancelled disposer does
                // not stop the goodbye message; any failure is swallowed so that freeing still
                // happens.
                await DisconnectAsync("Normal disconnect").ConfigureAwait(false);
            }
            catch
            {
            }

            if (this.session != IntPtr.Zero)
            {
                NativeMethods.libssh2_session_free(this.session);
            }

            this.socket?.Dispose();
            this.mutex.Dispose();
            disposed = true;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Reading this the first time runs CreateSftpChannel synchronously, which can block while
    /// libssh2 negotiates the subsystem.
    /// </summary>
    public SftpChannel? Sftp => this.sftpChannel?.Value;

    public CancellationToken DisposeToken => this.disposer.Token;

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Creates the socket, connects with the caller's token, then builds the session, handshakes,
    /// verifies the host key if a hash is configured, and lets the credentials authenticate against
    /// the session. On any failure, everything created so far is disposed and the exception is
    /// rethrown.
    /// </summary>
    public static async Task<Libssh2Session> ConnectAsync(SshHostAddress host, SshCredentials credentials, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(credentials);

        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        try
        {
            // The APM connect is wrapped in a task so that WaitAsync can abandon it on
            // cancellation; the check on the next line catches a cancellation that races with
            // completion.
            await Task.Factory.FromAsync(socket.BeginConnect, socket.EndConnect, host.HostName, host.Port, null).WaitAsync(cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            var session = new Libssh2Session();
            try
            {
                await session.HandshakeAsync(socket, cancellationToken).ConfigureAwait(false);
                if (host.HostKeyHash != null)
                {
                    // The expected hash's length names the digest: 16 bytes for MD5, 20 for SHA1.
                    var hashPtr = NativeMethods.libssh2_hostkey_hash(session.session, host.HostKeyHash.Length == 16 ? NativeMethods.HostKeyHash.MD5 : NativeMethods.HostKeyHash.SHA1);
                    // Exactly as many bytes as the expected hash are read from libssh2's buffer. A
                    // missing hash pointer or any byte difference rejects the host before
                    // credentials are sent.
                    var hostKeyHash = new byte[host.HostKeyHash.Length];
                    if (hashPtr != IntPtr.Zero)
                        Marshal.Copy(hashPtr, hostKeyHash, 0, hostKeyHash.Length);
                    if (hashPtr == IntPtr.Zero || !hostKeyHash.SequenceEqual(host.HostKeyHash))
                        throw new SshException($"The host key of {host} does not match the expected host key hash.");
                }
                // The session is returned only after authentication succeeds, so callers never get
                // an unauthenticated session.
                await credentials.ValidateAsync(session, cancellationToken).ConfigureAwait(false);
                return session;
            }
            catch
            {
                // Disposing the session also disposes the socket it stored during the handshake;
                // the outer catch then disposes the same socket again.
                session?.Dispose();
                throw;
            }
        }
        catch
        {
            socket?.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Does nothing unless connected. The disconnect call passes the default token, so it is never
    /// cancelled, and a zero SFTP handle so that errors are reported as SSH errors.
    /// </summary>
    public async Task DisconnectAsync(string reason)
    {
        if (this.connected)
        {
            try
            {
                using var reasonPtr = new MarshaledString(reason);
                using var lang = new MarshaledString(string.Empty);
                await this.InvokeAsync(() => NativeMethods.libssh2_session_disconnect_ex(this.session, NativeMethods.DisconnectReason.ByApplication, reasonPtr.Pointer, lang.Pointer), default, 0).ConfigureAwait(false);
            }
            finally
            {
                // Cleared even when sending fails, so a second disconnect or disposal does not
                // retry on a broken session.
                this.connected = false;
            }
        }
    }
    /// <summary>
    /// Synchronous twin of DisconnectAsync, used by Dispose(true); it blocks the calling thread
    /// while it waits on the mutex and the socket.
    /// </summary>
    public void Disconnect(string reason)
    {
        if (this.connected)
        {
            try
            {
                using var reasonPtr = new MarshaledString(reason);
                using var lang = new MarshaledString(string.Empty);
                this.Invoke(() => NativeMethods.libssh2_session_disconnect_ex(this.session, NativeMethods.DisconnectReason.ByApplication, reasonPtr.Pointer, lang.Pointer), default, 0);
            }
            finally
            {
                this.connected = false;
            }
        }
    }

    /// <summary>
    /// Opens a session channel, sets each environment variable, starts the command with exec, and
    /// streams stdout and stderr line by line to the callbacks until both reach EOF. It then waits
    /// for the channel to close and returns the exit status, or -1 if the command was ended by a
    /// signal.
    /// </summary>
    public async Task<int> ExecuteCommandAsync(string command, IReadOnlyDictionary<string, string>? environmentVariables, Action<string?> outputDataReceived, Action<string?> errorDataReceived, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(command))
            throw new ArgumentNullException(nameof(command));

        // Either the caller's cancellation or disposal of the session aborts the command.
        using var combined = CancellationTokenSource.CreateLinkedTokenSource(this.disposer.Token, cancellationToken);

        // Opening the channel returns a null pointer both on failure and on EAGAIN, so
        // InvokeHandleAsync reads the session errno to tell them apart and retries until a channel
        // is returned.
        IntPtr channel = await this.InvokeHandleAsync(() => NativeMethods.libssh2_channel_open_ex(this.session, "session", (uint)"session".Length, NativeMethods.LIBSSH2_CHANNEL_WINDOW_DEFAULT, NativeMethods.LIBSSH2_CHANNEL_PACKET_DEFAULT, IntPtr.Zero, 0), combined.Token).ConfigureAwait(false);
        try
        {
            combined.Token.ThrowIfCancellationRequested();
            if (environmentVariables != null)
            {
                // Each variable is sent as a separate request; a null value is sent as an empty
                // string.
                foreach (var envPair in environmentVariables)
                {
                    using var name = new MarshaledString(envPair.Key);
                    using var value = new MarshaledString(envPair.Value ?? string.Empty);
                    await this.InvokeAsync(() => NativeMethods.libssh2_channel_setenv_ex(channel, name.Pointer, name.Length, value.Pointer, value.Length), combined.Token).ConfigureAwait(false);
                }
            }

            combined.Token.ThrowIfCancellationRequested();
            using var marshaledCommand = new MarshaledString(command);
            await this.InvokeAsync(() => NativeMethods.libssh2_channel_process_startup(channel, "exec", (uint)"exec".Length, marshaledCommand.Pointer, marshaledCommand.Length), combined.Token).ConfigureAwait(false);
            // Stream 0 is stdout and stream 1 is stderr; both readers run concurrently, and each
            // native read takes the mutex in turn.
            var outputStreamTask = this.CopyChannelStreamAsync(channel, 0, outputDataReceived, combined.Token);
            var errorStreamTask = this.CopyChannelStreamAsync(channel, 1, errorDataReceived, combined.Token);
            await Task.WhenAll(outputStreamTask, errorStreamTask).ConfigureAwait(false);
            // Waiting for the close makes sure the exit status and signal have been received
            // before they are read.
            await this.InvokeAsync(() => NativeMethods.libssh2_channel_wait_closed(channel), combined.Token).ConfigureAwait(false);
            // A command ended by a signal has no exit status (libssh2 gives 0): -1 stands for it.
            NativeMethods.libssh2_channel_get_exit_signal(channel, 0, out nint signalLength, 0, 0, 0, 0);
            return signalLength == 0 ? NativeMethods.libssh2_channel_get_exit_status(channel) : -1;
        }
        finally
        {
            // Freed with the disposer token rather than the linked one, so a caller's cancellation
            // does not skip the cleanup.
            if (channel != IntPtr.Zero)
                await this.InvokeAsync(() => NativeMethods.libssh2_channel_free(channel), this.disposer.Token).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Collects every decoded line into lists and returns them with the exit code. A
    /// whitespace-only command passes the check below but is rejected by the overload it calls.
    /// </summary>
    public async Task<SshCommandResult> ExecuteCommandAsync(string command, IReadOnlyDictionary<string, string>? environmentVariables = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(command))
            throw new ArgumentNullException(nameof(command));

        var output = new List<string>();
        var error = new List<string>();

        return new SshCommandResult(
            await this.ExecuteCommandAsync(command, environmentVariables, s => output.Add(s), s => error.Add(s), cancellationToken).ConfigureAwait(false),
            output,
            error
        );
    }
    /// <summary>
    /// Reads the channel stream in chunks of up to 8192 bytes into an unmanaged buffer and feeds
    /// each result to a UTF-8 line decoder, which calls dataReceived. It stops only when a read
    /// returns zero or less and libssh2 reports EOF, so an empty read before EOF simply loops
    /// again.
    /// </summary>
    internal async Task CopyChannelStreamAsync(IntPtr channel, int stream, Action<string?> dataReceived, CancellationToken cancellationToken)
    {
        var buffer = Marshal.AllocHGlobal(8192);
        try
        {
            int bytesRead = 0;
            var decoder = new LineDecoder(dataReceived, System.Text.Encoding.UTF8);
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // With non-blocking reads, InvokeAsync retries on EAGAIN internally, so a read
                // result reaching here is data, zero, or an error that has already thrown.
                bytesRead = await this.InvokeAsync(() => NativeMethods.libssh2_channel_read_ex(channel, stream, buffer, new IntPtr(8192)), cancellationToken).ConfigureAwait(false);
                decoder.Write(buffer, bytesRead);
                // The EOF check is made only after an empty read, so data already buffered by
                // libssh2 is drained first.
                if (bytesRead <= 0 && this.Invoke(() => NativeMethods.libssh2_channel_eof(channel), cancellationToken) != 0)
                {
                    break;
                }
            }

            // Flushed once at the end, after the last chunk has been written to the decoder.
            decoder.Flush();
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
    /// <summary>
    /// Authenticates with a password copied from the SecureString into unmanaged ANSI memory; that
    /// copy is zeroed and freed even if authentication fails.
    /// </summary>
    internal async Task ValidateCredentialsAsync(SshPasswordCredentials credentials, CancellationToken cancellationToken)
    {
        using var marshaledUserName = new MarshaledString(credentials.UserName);
        var marshaledPassword = Marshal.SecureStringToGlobalAllocAnsi(credentials.Password);
        try
        {
            uint passwordLength = 0;
            // Counts the bytes up to the terminating NUL, for example 3 for "abc", because libssh2
            // takes an explicit length.
            while (Marshal.ReadByte(marshaledPassword, (int)passwordLength) != 0)
                passwordLength++;

            await this.InvokeAsync(() => NativeMethods.libssh2_userauth_password_ex(this.session, marshaledUserName.Pointer, marshaledUserName.Length, marshaledPassword, passwordLength, IntPtr.Zero), cancellationToken, 0).ConfigureAwait(false);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocAnsi(marshaledPassword);
        }
    }

    /// <summary>
    /// Authenticates with an in-memory private key and an optional passphrase, passing no public
    /// key so that libssh2 works it out from the private key.
    /// </summary>
    internal async Task ValidateCredentialsAsync(SshPrivateKeyCredentials credentials, CancellationToken cancellationToken)
    {
        using var marshaledUserName = new MarshaledString(credentials.UserName);
        GCHandle? privateKeyHandle = null;
        nint passphraseHandle = IntPtr.Zero;
        try
        {
            // The key array is pinned so that its address stays valid while the native call runs,
            // including across EAGAIN retries.
            privateKeyHandle = GCHandle.Alloc(credentials.PrivateKey, GCHandleType.Pinned);
            if (credentials.Passphrase != null)
                passphraseHandle = Marshal.SecureStringToGlobalAllocAnsi(credentials.Passphrase);

            await this.InvokeAsync(() => NativeMethods.libssh2_userauth_publickey_frommemory(
                this.session,
                marshaledUserName.Pointer,
                (nint)marshaledUserName.Length,
                IntPtr.Zero, // no public key provided
                IntPtr.Zero, // -/-
                privateKeyHandle.Value.AddrOfPinnedObject(),
                (nint)credentials.PrivateKey.Length,
                passphraseHandle // can be null pointer
            ), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Unpinning and zero-freeing happen in finally, so the key stays pinned and the
            // passphrase copy stays in memory no longer than the call.
            if (privateKeyHandle != null)
                privateKeyHandle.Value.Free();

            if (passphraseHandle != IntPtr.Zero)
                Marshal.ZeroFreeGlobalAllocAnsi(passphraseHandle);
        }
    }

    /// <summary>
    /// These adapters pass a native call to the retry loops together with the way its result is
    /// read as an error code. For int results, the value itself is the code. For pointer results,
    /// the pointer is cast to int. For handle results, a null pointer means reading the session's
    /// last errno, and any other pointer means success.
    /// </summary>
    internal Task<int> InvokeAsync(Func<int> func, CancellationToken cancellationToken, nint sftp = 0) => this.WithSocketAsync(func, res => res, sftp, cancellationToken);
    internal Task<IntPtr> InvokeAsync(Func<IntPtr> func, CancellationToken cancellationToken, nint sftp = 0) => this.WithSocketAsync(func, res => res.ToInt32(), sftp, cancellationToken);
    internal Task<IntPtr> InvokeHandleAsync(Func<IntPtr> func, CancellationToken cancellationToken, nint sftp = 0) => this.WithSocketAsync(func, ptr => ptr == IntPtr.Zero ? NativeMethods.libssh2_session_last_errno(this.session) : 0, sftp, cancellationToken);
    
    /// <summary>
    /// Synchronous counterparts of the async adapters; they block the calling thread on the mutex
    /// and on Socket.Select.
    /// </summary>
    internal int Invoke(Func<int> func, CancellationToken cancellationToken, nint sftp = 0) => this.WithSocket(func, res => res, sftp, cancellationToken);
    internal IntPtr Invoke(Func<IntPtr> func, CancellationToken cancellationToken, nint sftp = 0) => this.WithSocket(func, res => res.ToInt32(), sftp, cancellationToken);
    internal IntPtr InvokeHandle(Func<IntPtr> func, CancellationToken cancellationToken, nint sftp = 0) => this.WithSocket(func, ptr => ptr == IntPtr.Zero ? NativeMethods.libssh2_session_last_errno(this.session) : 0, sftp, cancellationToken);

    /// <summary>
    /// With disposing true, the SFTP channel is disposed, pending work is cancelled, and the
    /// session is disconnected before the native session is freed. With disposing false (from the
    /// finalizer), only the native free runs.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                if (sftpChannel?.IsValueCreated == true)
                {
                    sftpChannel.Value.Dispose();
                    sftpChannel = null;
                }

                this.disposer.Cancel();
                this.disposer.Dispose();

                try
                {
                    this.Disconnect("Normal disconnect");
                }
                catch
                {
                }
            }

            // Runs on both paths because the native session is unmanaged and would otherwise leak.
            if (this.session != IntPtr.Zero)
            {
                NativeMethods.libssh2_session_free(this.session);
            }

            // The socket and mutex are managed objects, so they are released only on the explicit
            // dispose path.
            if (disposing)
            {
                this.socket?.Dispose();
                this.mutex.Dispose();
            }

            disposed = true;
        }
    }
    /// <summary>
    /// Loops until the native call returns something other than EAGAIN. Each try runs the call on
    /// the thread pool while holding the mutex. A non-EAGAIN result goes to HandleError, which
    /// throws for negative codes, and is otherwise returned. On EAGAIN, the loop asks libssh2 which
    /// direction it is waiting for, releases the mutex, and waits before trying again.
    /// </summary>
    private async Task<T> WithSocketAsync<T>(Func<T> run, Func<T, int> getError, nint sftp, CancellationToken cancellationToken)
    {
        while (true)
        {
            await this.mutex.WaitAsync(cancellationToken).ConfigureAwait(false);
            T res;
            int code;
            try
            {
                // The call runs on the thread pool so that a native call that takes a while does
                // not hold up the awaiting thread.
                res = await Task.Run(run, cancellationToken).ConfigureAwait(false);
                code = getError(res);
            }
            catch
            {
                this.mutex.Release();
                throw;
            }

            // Positive and zero codes also pass through HandleError, which ignores them, so byte
            // counts and handles reach the caller unchanged.
            if (code != NativeMethods.LIBSSH2_ERROR_EAGAIN)
            {
                try
                {
                    this.HandleError(code, sftp);
                }
                finally
                {
                    this.mutex.Release();
                }

                return res;
            }

            int blockDirections;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Block directions are read while still holding the mutex, so no other call can
                // change the session state between the EAGAIN and this query.
                blockDirections = NativeMethods.libssh2_session_block_directions(this.session);
            }
            finally
            {
                // Add a mandatory delay by releasing the mutex while we wait for the socket knowing we are going to retry.
                this.mutex.Release();
            }

            // When libssh2 reports no direction, there is nothing to select on, so a fixed 5 ms
            // pause avoids spinning.
            if (blockDirections == 0)
            {
                await Task.Delay(5, cancellationToken).ConfigureAwait(false);
                continue;
            }

            // Only the directions libssh2 is waiting for are watched; if both are set, the socket
            // appears in both lists.
            var checkRead = new List<Socket>(1);
            var checkWrite = new List<Socket>(1);
            if ((blockDirections & NativeMethods.SESSION_BLOCK_INBOUND) != 0)
            {
                checkRead.Add(this.socket!);
            }

            if ((blockDirections & NativeMethods.SESSION_BLOCK_OUTBOUND) != 0)
            {
                checkWrite.Add(this.socket!);
            }

            // This prevents consuming too much CPU while waiting on the blocking direction
            await Task.Run(() => Socket.Select(checkRead, checkWrite, null, 1000000), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same loop as WithSocketAsync but fully blocking: Thread.Sleep for the 5 ms pause and
    /// Socket.Select for up to one second, on the calling thread.
    /// </summary>
    private T WithSocket<T>(Func<T> run, Func<T, int> getError, nint sftp, CancellationToken cancellationToken)
    {
        while (true)
        {
            T res;
            int code;
            this.mutex.Wait(cancellationToken);
            try
            {
                res = run();
                code = getError(res);
            }
            catch
            {
                this.mutex.Release();
                throw;
            }

            if (code != NativeMethods.LIBSSH2_ERROR_EAGAIN)
            {
                try
                {
                    this.HandleError(code, sftp);
                }
                finally
                {
                    this.mutex.Release();
                }

                return res;
            }

            int blockDirections;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                blockDirections = NativeMethods.libssh2_session_block_directions(this.session);
            }
            finally
            {
                // Add a mandatory delay by releasing the mutex while we wait for the socket knowing we are going to retry.
                this.mutex.Release();
            }

            if (blockDirections == 0)
            {
                System.Threading.Thread.Sleep(5);
                continue;
            }

            var checkRead = new List<Socket>(1);
            var checkWrite = new List<Socket>(1);
            if ((blockDirections & NativeMethods.SESSION_BLOCK_INBOUND) != 0)
                checkRead.Add(this.socket!);

            if ((blockDirections & NativeMethods.SESSION_BLOCK_OUTBOUND) != 0)
                checkWrite.Add(this.socket!);

            // This prevents consuming too much CPU while waiting on the blocking direction
            Socket.Select(checkRead, checkWrite, null, 1000000);
        }
    }
    /// <summary>
    /// Does nothing for non-negative codes. For a negative code, it reads libssh2's last error
    /// message and throws only if a message pointer is returned. SFTP protocol errors become
    /// SftpException, with the SFTP status read from the given SFTP handle; all other errors become
    /// SshException with the libssh2 code.
    /// </summary>
    private void HandleError(int res, nint sftp)
    {
        if (res < 0)
        {
            int? sftpError = null;
            // The SFTP status exists only on the SFTP handle, so it is read before the session
            // error is fetched and only when a handle was passed.
            if (res == NativeMethods.LIBSSH2_ERROR_SFTP_PROTOCOL && sftp != IntPtr.Zero)
                sftpError = (int)NativeMethods.libssh2_sftp_last_error(sftp);

            NativeMethods.libssh2_session_last_error(this.session, out nint errmsg, out int length, 0);
            if (errmsg != IntPtr.Zero)
            {
                string? message = Marshal.PtrToStringAnsi(errmsg, length);
                if (res == NativeMethods.LIBSSH2_ERROR_SFTP_PROTOCOL)
                {
                    // A status inside the table is named in the message; for example, status 2
                    // with the libssh2 message M gives "M (no such file)", and an empty message
                    // gives just "no such file".
                    if (sftpError != null && sftpError.Value >= 0 && sftpError.Value < SftpErrorCodes.Length)
                    {
                        string name = SftpErrorCodes[sftpError.Value];
                        if (string.IsNullOrEmpty(message))
                            message = name;
                        else
                            message = $"{message} ({name})";
                    }
                    else if (sftp == IntPtr.Zero)
                    {
                        // When the caller did not pass an SFTP handle, the message records that
                        // the status could not be read; the exception then uses status 0.
                        message = string.IsNullOrEmpty(message) ? "[internal error: no sftp context]" : $"{message} [internal error: no sftp context]";
                    }

                    if (!string.IsNullOrWhiteSpace(message))
                        throw new SftpException(sftpError ?? 0, message);

                    throw new SftpException(sftpError ?? 0);
                }
                else if (!string.IsNullOrWhiteSpace(message))
                {
                    throw new SshException(res, message);
                }

                throw new SshException(res);
            }
        }
    }
    /// <summary>
    /// Runs once through the Lazy field; libssh2_sftp_init returns null on EAGAIN, so InvokeHandle
    /// retries it, and the channel keeps a reference to this session for its own native calls.
    /// </summary>
    private Libssh2SftpChannel CreateSftpChannel()
    {
        IntPtr sftpChannelPtr = this.InvokeHandle(() => NativeMethods.libssh2_sftp_init(this.session), this.disposer.Token);
        return new Libssh2SftpChannel(sftpChannelPtr, this);
    }
    /// <summary>
    /// Stores the socket before the handshake, because the retry loops select on this.socket
    /// whenever the handshake returns EAGAIN.
    /// </summary>
    private async Task HandshakeAsync(Socket socket, CancellationToken cancellationToken)
    {
        this.socket = socket;
        await this.InvokeAsync(() => NativeMethods.libssh2_session_handshake(this.session, socket.Handle), cancellationToken).ConfigureAwait(false);
        // Reached only after a successful handshake; a failed handshake leaves connected false, so
        // no disconnect message is sent.
        this.connected = true;
    }
}
