/*
 * Wraps a libssh2 session in non-blocking mode over a TCP socket, and offers connection setup,
 * authentication, remote command execution and lazy SFTP access. ConnectAsync opens the socket,
 * runs the handshake, optionally checks the host key hash and then lets the credentials object
 * call back into one of the ValidateCredentialsAsync overloads. Every native call goes through
 * Invoke or InvokeAsync, which hold a one-slot semaphore around the call and retry whenever the
 * result is -37. Between retries they wait on the socket in the directions
 * libssh2_session_block_directions reports. HandleError turns negative results into SshException
 * or SftpException, and Dispose tears down the SFTP channel, the disconnect, the native session
 * and the socket in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Privobex.Ssh.Libssh2.NativeMethods;

namespace Privobex.Ssh.Libssh2
{
    internal sealed class Libssh2Session : SshSession
    {
        /// <summary>
        /// Native session handle from libssh2_session_init_ex; it is passed to every session-level
        /// native call and freed once in Dispose.
        /// </summary>
        internal IntPtr session;
        /// <summary>
        /// Set by HandshakeAsync and used by the retry loops to wait on readability or writability
        /// between non-blocking attempts.
        /// </summary>
        internal Socket socket;
        /// <summary>
        /// Created on first read of Sftp and set to null by Dispose, after which Sftp returns null.
        /// </summary>
        private Lazy<Libssh2SftpChannel> sftpChannel;
        /// <summary>
        /// True only between a successful handshake and the first Disconnect or DisconnectAsync, so
        /// a disconnect is sent at most once.
        /// </summary>
        private bool connected;
        private bool disposed;
        /// <summary>
        /// Serializes native calls on this session, including the stdout and stderr readers that
        /// ExecuteCommandAsync runs concurrently.
        /// </summary>
        private SemaphoreSlim mutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancelled in Dispose; ExecuteCommandAsync links it with the caller's token so running
        /// commands stop when the session is disposed.
        /// </summary>
        private CancellationTokenSource disposer = new CancellationTokenSource();

        private Libssh2Session()
        {
            this.session = libssh2_session_init_ex(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // Non-blocking mode is why every later native call must go through the retry loops
            // rather than being called directly.
            _ = libssh2_session_set_blocking(this.session, 0);

            this.sftpChannel = new Lazy<Libssh2SftpChannel>(this.CreateSftpChannel);
        }
        ~Libssh2Session()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The first read opens the SFTP subsystem synchronously through InvokeHandle and may throw
        /// if that fails.
        /// </summary>
        public override SftpChannel Sftp => this.sftpChannel?.Value;

        public static async Task<SshSession> ConnectAsync(SshHostAddress host, SshCredentials credentials, CancellationToken cancellationToken)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));
            if (credentials == null)
                throw new ArgumentNullException(nameof(credentials));

            // Disposed by the outer catch on any failure, including cancellation after the connect
            // completes.
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                await Task.Factory.FromAsync(
                    socket.BeginConnect,
                    socket.EndConnect,
                    host.HostName,
                    host.Port,
                    null
                ).ConfigureAwait(false);

                // The connect itself is not cancellable, so cancellation is only observed once it
                // has finished.
                cancellationToken.ThrowIfCancellationRequested();

                var session = new Libssh2Session();
                try
                {
                    await session.HandshakeAsync(socket, cancellationToken).ConfigureAwait(false);
                    if (host.HostKeyHash != null)
                    {
                        // The expected hash's length names the digest: 16 bytes for MD5, 20 for SHA1.
                        var hostKeyHash = await session.GetHostKeyHashAsync(host.HostKeyHash.Length == 16 ? HostKeyHash.MD5 : HostKeyHash.SHA1).ConfigureAwait(false);
                        if (hostKeyHash == null || !hostKeyHash.SequenceEqual(host.HostKeyHash))
                            throw new SshException($"The host key of {host} does not match the expected host key hash.");
                    }
                    // The credentials object chooses which authentication call to make; any
                    // failure here disposes the session and the socket.
                    await credentials.ValidateAsync(session, cancellationToken).ConfigureAwait(false);

                    return session;
                }
                catch
                {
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
        /// The default token makes the disconnect itself uncancellable, and the flag is cleared in
        /// finally so a failed attempt is not retried.
        /// </summary>
        public async Task DisconnectAsync(string reason)
        {
            if (this.connected)
            {
                try
                {
                    using (var marshaledReason = new MarshaledString(reason))
                    using (var marshaledLang = new MarshaledString(string.Empty))
                    {
                        await this.InvokeAsync(() => libssh2_session_disconnect_ex(this.session, DisconnectReason.ByApplication, marshaledReason.Pointer, marshaledLang.Pointer), default(CancellationToken)).ConfigureAwait(false);
                    }
                }
                finally
                {
                    this.connected = false;
                }
            }
        }
        /// <summary>
        /// Synchronous twin of DisconnectAsync, used by Dispose where awaiting is not possible.
        /// </summary>
        public void Disconnect(string reason)
        {
            if (this.connected)
            {
                try
                {
                    using (var marshaledReason = new MarshaledString(reason))
                    using (var marshaledLang = new MarshaledString(string.Empty))
                    {
                        this.Invoke(() => libssh2_session_disconnect_ex(this.session, DisconnectReason.ByApplication, marshaledReason.Pointer, marshaledLang.Pointer), default(CancellationToken));
                    }
                }
                finally
                {
                    this.connected = false;
                }
            }
        }
        public override async Task<int> ExecuteCommandAsync(string command, IReadOnlyDictionary<string, string> environmentVariables, Action<string> outputDataReceived, Action<string> errorDataReceived, CancellationToken cancellationToken)
        {
            // Whitespace-only commands are rejected with ArgumentNullException as well as null or
            // empty ones.
            if (string.IsNullOrWhiteSpace(command))
                throw new ArgumentNullException(nameof(command));

            using var combined = CancellationTokenSource.CreateLinkedTokenSource(this.disposer.Token, cancellationToken);
            // InvokeHandleAsync treats a zero channel pointer as failure and reads the session's
            // last errno to decide between retrying and throwing.
            var channel = await this.InvokeHandleAsync(() => libssh2_channel_open_ex(this.session, "session", (uint)"session".Length, 2097152u, 32768u, IntPtr.Zero, 0), combined.Token).ConfigureAwait(false);
            try
            {
                // Only the caller's token is checked here, while the later checks use the combined
                // token that also fires on Dispose.
                cancellationToken.ThrowIfCancellationRequested();

                if (environmentVariables != null)
                {
                    foreach (var variable in environmentVariables)
                    {
                        using var name = new MarshaledString(variable.Key);
                        // A null value is sent as an empty string, so the variable is still set on
                        // the remote side.
                        using var value = new MarshaledString(variable.Value ?? string.Empty);

                        _ = await this.InvokeAsync(
                            () => libssh2_channel_setenv_ex(channel, name.Pointer, name.Length, value.Pointer, value.Length),
                            combined.Token
                        ).ConfigureAwait(false);
                    }
                }

                combined.Token.ThrowIfCancellationRequested();

                using (var marshaledCommand = new MarshaledString(command))
                {
                    _ = await this.InvokeAsync(
                        () => libssh2_channel_process_startup(channel, "exec", (uint)"exec".Length, marshaledCommand.Pointer, marshaledCommand.Length),
                        combined.Token
                    ).ConfigureAwait(false);

                    // Stream 0 feeds outputDataReceived and stream 1 feeds errorDataReceived; both
                    // readers run concurrently but take turns through the mutex.
                    var copyOut = this.CopyChannelStreamAsync(channel, 0, outputDataReceived, combined.Token);
                    var copyErr = this.CopyChannelStreamAsync(channel, 1, errorDataReceived, combined.Token);

                    await Task.WhenAll(copyOut, copyErr).ConfigureAwait(false);

                    // Close and wait_closed run only after both streams reach EOF, so the exit
                    // status read afterwards has been received.
                    _ = await this.InvokeAsync(() => libssh2_channel_close(channel), combined.Token).ConfigureAwait(false);
                    _ = await this.InvokeAsync(() => libssh2_channel_wait_closed(channel), combined.Token).ConfigureAwait(false);

                    return libssh2_channel_get_exit_status(channel);
                }
            }
            finally
            {
                // The free uses only the disposer token, so a caller's cancellation still releases
                // the native channel.
                if (channel != IntPtr.Zero)
                    await this.InvokeAsync(() => libssh2_channel_free(channel), this.disposer.Token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads one channel stream through a single 8192-byte unmanaged buffer until a read
        /// returns nothing and the channel reports EOF, then flushes what the decoder still holds.
        /// </summary>
        internal async Task CopyChannelStreamAsync(IntPtr channel, int stream, Action<string> dataReceived, CancellationToken cancellationToken)
        {
            const int bufferSize = 8192;

            var buffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                var bytesRead = 0;
                var output = new LineDecoder(dataReceived, Encoding.UTF8);

                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Whole-call cancellation is handled by the retry loop, and the token check
                    // above stops the loop between reads.
                    bytesRead = await this.InvokeAsync(() => libssh2_channel_read_ex(channel, stream, buffer, new IntPtr(bufferSize)), cancellationToken).ConfigureAwait(false);
                    output.Write(buffer, bytesRead);

                    // An empty read alone does not end the loop, because it may only mean no data
                    // yet; the EOF check decides whether to stop or read again.
                    if (bytesRead <= 0)
                    {
                        // The synchronous Invoke blocks this task's thread while it holds the
                        // mutex for the short EOF query.
                        if (this.Invoke(() => libssh2_channel_eof(channel), cancellationToken) != 0)
                            break;
                    }
                }

                output.Flush();
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// Authenticates with a password kept as a SecureString and copied into unmanaged ANSI
        /// memory only for the duration of the native call.
        /// </summary>
        internal async Task ValidateCredentialsAsync(SshPasswordCredentials credentials, CancellationToken cancellationToken)
        {
            using (var marshaledUserName = new MarshaledString(credentials.UserName))
            {
                var marshaledPassword = Marshal.SecureStringToGlobalAllocAnsi(credentials.Password);
                try
                {
                    // The length is counted up to the terminating zero byte the ANSI marshaling
                    // appends; for "abc" the loop stops at 3.
                    uint passwordLength = 0;
                    while (Marshal.ReadByte(marshaledPassword, (int)passwordLength) != 0)
                        passwordLength++;

                    await this.InvokeAsync(
                        () => libssh2_userauth_password_ex(
                            this.session,
                            marshaledUserName.Pointer,
                            marshaledUserName.Length,
                            marshaledPassword,
                            passwordLength,
                            IntPtr.Zero
                        ),
                        cancellationToken
                    ).ConfigureAwait(false);
                }
                finally
                {
                    // Zeroes the unmanaged copy before freeing it, whether authentication
                    // succeeded or threw.
                    Marshal.ZeroFreeGlobalAllocAnsi(marshaledPassword);
                }
            }
        }
        /// <summary>
        /// Authenticates with an in-memory private key; no public key is passed, so two zero
        /// pointers stand in for it.
        /// </summary>
        internal async Task ValidateCredentialsAsync(SshPrivateKeyCredentials credentials, CancellationToken cancellationToken)
        {
            using (var marshaledUserName = new MarshaledString(credentials.UserName))
            {
                GCHandle? privateKeyHandle = null;
                IntPtr passphraseHandle = IntPtr.Zero;
                try
                {
                    // Pinning keeps the key bytes at a fixed address while the native call may run
                    // on another thread and be retried several times.
                    privateKeyHandle = GCHandle.Alloc(credentials.PrivateKey, GCHandleType.Pinned);
                    if (credentials.Passphrase != null)
                        passphraseHandle = Marshal.SecureStringToGlobalAllocAnsi(credentials.Passphrase);

                    await this.InvokeAsync(
                        () => libssh2_userauth_publickey_frommemory(
                            this.session,
                            marshaledUserName.Pointer,
                            new IntPtr(marshaledUserName.Length),
                            IntPtr.Zero,
                            IntPtr.Zero,
                            privateKeyHandle.Value.AddrOfPinnedObject(),
                            new IntPtr(credentials.PrivateKey.Length),
                            passphraseHandle),
                        cancellationToken
                    ).ConfigureAwait(false);
                }
                finally
                {
                    privateKeyHandle?.Free();
                    if (passphraseHandle != IntPtr.Zero)
                        Marshal.ZeroFreeGlobalAllocAnsi(passphraseHandle);
                }
            }
        }

        /// <summary>
        /// For calls returning a status code, the result itself is the error value: negative
        /// throws, -37 retries, anything else is returned.
        /// </summary>
        internal Task<int> InvokeAsync(Func<int> func, CancellationToken cancellationToken, IntPtr sftp = default)
        {
            return this.WithSocketAsync(func, res => res, sftp, cancellationToken);
        }

        /// <summary>
        /// The pointer result is converted to an int, so a pointer-returning call is treated as
        /// failing only when that value is negative.
        /// </summary>
        internal Task<IntPtr> InvokeAsync(Func<IntPtr> func, CancellationToken cancellationToken, IntPtr sftp = default)
        {
            return this.WithSocketAsync(func, res => res.ToInt32(), sftp, cancellationToken);
        }

        /// <summary>
        /// For calls returning a handle, zero means failure and the session's last errno supplies
        /// the code; any nonzero pointer counts as success.
        /// </summary>
        internal Task<IntPtr> InvokeHandleAsync(Func<IntPtr> func, CancellationToken cancellationToken, IntPtr sftp = default)
        {
            return this.WithSocketAsync(
                func,
                ptr => ptr == IntPtr.Zero ? libssh2_session_last_errno(this.session) : 0,
                sftp,
                cancellationToken
            );
        }

        /// <summary>
        /// Retry loop for non-blocking native calls: take the mutex, run the call, and either
        /// finish through HandleError or release the mutex and wait for the socket before trying
        /// again.
        /// </summary>
        private async Task<T> WithSocketAsync<T>(Func<T> run, Func<T, int> getError, IntPtr sftp, CancellationToken cancellationToken)
        {
            while (true)
            {
                await this.mutex.WaitAsync(cancellationToken).ConfigureAwait(false);

                T result;
                int err;
                try
                {
                    // Runs the native call on a pool thread; if it throws or is cancelled before
                    // starting, the catch releases the mutex before rethrowing.
                    result = await Task.Run(run, cancellationToken).ConfigureAwait(false);
                    err = getError(result);
                }
                catch
                {
                    this.mutex.Release();
                    throw;
                }

                // Every result except -37 ends the loop, and HandleError returns quietly for
                // non-negative values.
                if (err != -37)
                {
                    try
                    {
                        this.HandleError(err, sftp);
                    }
                    finally
                    {
                        this.mutex.Release();
                    }

                    return result;
                }

                int blockDirs;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Read while the mutex is still held so it reflects the call that just
                    // returned and not one from another caller.
                    blockDirs = libssh2_session_block_directions(this.session);
                }
                finally
                {
                    this.mutex.Release();
                }

                // When libssh2 names no direction, the loop waits 5 ms and retries the call.
                if (blockDirs == 0)
                {
                    await Task.Delay(5, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                var checkRead = new List<Socket>(1);
                var checkWrite = new List<Socket>(1);

                // Bit 1 adds the socket to the read check and bit 2 to the write check; a value of
                // 3 waits on both.
                if ((blockDirs & 1) != 0)
                    checkRead.Add(this.socket);
                if ((blockDirs & 2) != 0)
                    checkWrite.Add(this.socket);

                // Waits at most 1,000,000 microseconds (one second); the loop retries the call
                // whether the wait ended on readiness or on timeout.
                await Task.Run(() => Socket.Select(checkRead, checkWrite, null, 1_000_000), cancellationToken).ConfigureAwait(false);
            }
        }

        internal int Invoke(Func<int> func, CancellationToken cancellationToken, IntPtr sftp = default)
        {
            return this.WithSocket(func, res => res, sftp, cancellationToken);
        }

        internal IntPtr Invoke(Func<IntPtr> func, CancellationToken cancellationToken, IntPtr sftp = default)
        {
            return this.WithSocket(func, res => res.ToInt32(), sftp, cancellationToken);
        }

        internal IntPtr InvokeHandle(Func<IntPtr> func, CancellationToken cancellationToken, IntPtr sftp = default)
        {
            return this.WithSocket(
                func,
                ptr => ptr == IntPtr.Zero ? libssh2_session_last_errno(this.session) : 0,
                sftp,
                cancellationToken
            );
        }

        /// <summary>
        /// Blocking twin of WithSocketAsync with the same mutex, error mapping and retry rules, but
        /// it sleeps and selects on the calling thread.
        /// </summary>
        private T WithSocket<T>(Func<T> run, Func<T, int> getError, IntPtr sftp, CancellationToken cancellationToken)
        {
            while (true)
            {
                this.mutex.Wait(cancellationToken);

                T result;
                int err;
                try
                {
                    result = run();
                    err = getError(result);
                }
                catch
                {
                    this.mutex.Release();
                    throw;
                }

                if (err != -37)
                {
                    try
                    {
                        this.HandleError(err, sftp);
                    }
                    finally
                    {
                        this.mutex.Release();
                    }

                    return result;
                }

                int blockDirs;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    blockDirs = libssh2_session_block_directions(this.session);
                }
                finally
                {
                    this.mutex.Release();
                }

                if (blockDirs == 0)
                {
                    Thread.Sleep(5);
                    continue;
                }

                var checkRead = new List<Socket>(1);
                var checkWrite = new List<Socket>(1);

                if ((blockDirs & 1) != 0)
                    checkRead.Add(this.socket);
                if ((blockDirs & 2) != 0)
                    checkWrite.Add(this.socket);

                Socket.Select(checkRead, checkWrite, null, 1_000_000);
            }
        }

        /// <summary>
        /// Managed teardown runs only when disposing is true; the finalizer path frees only the
        /// native session.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The SFTP channel is disposed first, while the session it was opened on is
                    // still alive and connected.
                    if (this.sftpChannel.IsValueCreated)
                    {
                        this.sftpChannel.Value.Dispose();
                        this.sftpChannel = null;
                    }

                    // Cancelling first stops command readers, which would otherwise compete with
                    // the disconnect for the mutex.
                    this.disposer.Cancel();
                    this.disposer.Dispose();

                    try
                    {
                        // Errors during the goodbye message are swallowed so the native session
                        // and socket are still released.
                        this.Disconnect("Normal disconnect");
                    }
                    catch
                    {
                    }
                }

                // libssh2_session_free runs after the disconnect and before the socket is
                // disposed, so the session never outlives the socket it used.
                if (this.session != IntPtr.Zero)
                    libssh2_session_free(this.session);

                if (disposing)
                {
                    this.socket?.Dispose();
                    this.mutex.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Copies a plain string character by character into a read-only SecureString.
        /// </summary>
        private static SecureString GetSecureString(string s)
        {
            var secure = new SecureString();
            foreach (var c in s)
                secure.AppendChar(c);
            secure.MakeReadOnly();

            return secure;
        }
        /// <summary>
        /// Turns a negative native result into an exception with libssh2's last error message;
        /// non-negative results return, and if libssh2 supplies no message pointer nothing is
        /// thrown.
        /// </summary>
        private void HandleError(int res, IntPtr sftp)
        {
            if (res >= 0)
                return;

            int? sftpErrorCode = null;
            // The SFTP status code is read only for -31 and only when the caller passed an sftp
            // handle.
            if (res == -31 && sftp != IntPtr.Zero)
                sftpErrorCode = (int)libssh2_sftp_last_error(sftp);

            libssh2_session_last_error(this.session, out var msgPtr, out var msgLength, 0);
            if (msgPtr != IntPtr.Zero)
            {
                var msg = Marshal.PtrToStringAnsi(msgPtr, msgLength);
                if (res == -31)
                {
                    // The text is appended when the code falls within SftpErrorCodes: with message
                    // "X" and code 2 this yields "X (no such file)", and with an empty message
                    // just "no such file".
                    if (sftpErrorCode != null && sftpErrorCode >= 0 && sftpErrorCode < SftpErrorCodes.Length)
                    {
                        var sftpErrorText = SftpErrorCodes[sftpErrorCode.Value];
                        msg = string.IsNullOrEmpty(msg) ? sftpErrorText : msg + " (" + sftpErrorText + ")";
                    }
                    else if (sftp == IntPtr.Zero)
                    {
                        msg = string.IsNullOrEmpty(msg) ? "[internal error: no sftp context]" : msg + " [internal error: no sftp context]";
                    }

                    // A missing SFTP code becomes 0 in the exception.
                    if (!string.IsNullOrWhiteSpace(msg))
                        throw new SftpException(sftpErrorCode.GetValueOrDefault(), msg);
                    else
                        throw new SftpException(sftpErrorCode.GetValueOrDefault());
                }
                else if (!string.IsNullOrWhiteSpace(msg))
                {
                    throw new SshException(res, msg);
                }
                else
                {
                    throw new SshException(res);
                }
            }
        }

        /// <summary>
        /// Runs the blocking InvokeHandle under the disposer token, so the Lazy factory throws if
        /// the session has already been disposed.
        /// </summary>
        private Libssh2SftpChannel CreateSftpChannel() => new Libssh2SftpChannel(this.InvokeHandle(() => libssh2_sftp_init(this.session), this.disposer.Token), this);

        /// <summary>
        /// Stores the socket before the handshake so that the retry loop can wait on it during the
        /// handshake's own retries.
        /// </summary>
        private async Task HandshakeAsync(Socket socket, CancellationToken cancellationToken)
        {
            this.socket = socket;
            // socket.Handle passes the operating-system socket handle to libssh2, which then reads
            // and writes on it directly.
            await this.InvokeAsync(() => libssh2_session_handshake(this.session, socket.Handle), cancellationToken).ConfigureAwait(false);

            // Set only after the handshake succeeds, so a failed handshake never triggers a
            // disconnect message.
            this.connected = true;
        }
        /// <summary>
        /// Copies the server key digest out of libssh2's buffer: 16 bytes for MD5 and 20 for SHA1;
        /// a zero pointer yields null, which ConnectAsync treats as a mismatch.
        /// </summary>
        private async Task<byte[]> GetHostKeyHashAsync(HostKeyHash type)
        {
            var ptr = await this.InvokeHandleAsync(() => libssh2_hostkey_hash(this.session, type), this.disposer.Token).ConfigureAwait(false);
            if (ptr == IntPtr.Zero)
                return null;

            byte[] result;
            if (type == HostKeyHash.MD5)
            {
                result = new byte[16];
            }
            else if (type == HostKeyHash.SHA1)
            {
                result = new byte[20];
            }
            else
            {
                throw new ArgumentException();
            }

            Marshal.Copy(ptr, result, 0, result.Length);
            return result;
        }
        /// <summary>
        /// Returns the comma-separated method names libssh2 reports for the user; for example
        /// "publickey,password" becomes two entries.
        /// </summary>
        private async Task<string[]> GetUserAuthListAsync(string userName)
        {
            using (var marshaledUserName = new MarshaledString(userName))
            {
                var ptr = await this.InvokeHandleAsync(() => libssh2_userauth_list(this.session, marshaledUserName.Pointer, marshaledUserName.Length), this.disposer.Token).ConfigureAwait(false);

                return Marshal.PtrToStringAnsi(ptr).Split(',');
            }
        }

        /// <summary>
        /// Indexed by the SFTP status code from libssh2_sftp_last_error, so entry 0 is success;
        /// HandleError bounds-checks the code against these 32 entries before using one.
        /// </summary>
        private static readonly string[] SftpErrorCodes = new[]
        {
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
        };
    }
}
