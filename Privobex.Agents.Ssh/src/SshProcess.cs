/*
 * Runs a command on a remote host over a libssh2 session channel, wrapped in an sh script whose
 * first output line is its own pid. Start opens the channel, sets environment variables, starts
 * the script, then runs two read loops that turn standard output and standard error into line
 * events. Start returns only once the pid line has arrived. When both loops end, an exit handler
 * reads the exit status and raises Exited. TerminateAsync kills that pid with a separate command,
 * and disposal cancels the loops and waits for the exit handler before freeing the channel. The
 * nested writer sends standard input through the same channel.
 */
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Ssh.Libssh2;
using Privobex.Diagnostics;
// using Privobex.IO.Windows; (no type of that namespace is in this build)

namespace Privobex.Agents.Ssh;

/// <summary>
/// One instance runs at most one command at a time. A failed start resets it so Start can be called
/// again.
/// </summary>
internal sealed class SshProcess : IRemoteProcess, IDisposable, IAsyncDisposable
{
    private readonly Libssh2Session session;
    private readonly RemoteProcessStartInfo startInfo;
    private readonly CancellationTokenSource cancelSource;
    /// <summary>
    /// Guards completion of the pid source, because the stdout read loop and the exit handler can
    /// both try to complete it.
    /// </summary>
    private readonly object pidLock;
    /// <summary>
    /// Completed with the pid from the script's first output line, or cancelled by the exit handler
    /// if output ends without one.
    /// </summary>
    private readonly TaskCompletionSource<int> pidCompletionSource;
    /// <summary>
    /// Native channel handle; zero means no channel is open.
    /// </summary>
    private nint channel;
    private SshWriter? inputWriter;
    private Task? allDataReceived;
    /// <summary>
    /// Continuation of both read loops. A non-null value marks the process as started.
    /// </summary>
    private Task? processExited;
    private bool disposed;

    public SshProcess(RemoteProcessStartInfo startInfo, Libssh2Session session)
    {
        this.session = session;
        this.startInfo = startInfo;

        this.cancelSource = new CancellationTokenSource();
        this.pidCompletionSource = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        this.pidLock = new object();
    }

    public event EventHandler<ProcessDataReceivedEventArgs>? OutputDataReceived;
    public event EventHandler<ProcessDataReceivedEventArgs>? ErrorDataReceived;
    public event EventHandler? Exited;

    public int? ExitCode { get; private set; }
    /// <summary>
    /// Without redirected input there is no writer, so writes go to TextWriter.Null and are
    /// discarded.
    /// </summary>
    public TextWriter StandardInput => this.inputWriter as TextWriter ?? TextWriter.Null;

    private bool HasStarted => this.processExited is not null;
    private bool HasExited => this.processExited?.IsCompleted == true;

    /// <summary>
    /// The token only stops the wait; the remote command keeps running.
    /// </summary>
    public Task WaitAsync(CancellationToken cancellationToken)
    {
        if (!this.HasStarted)
            throw new InvalidOperationException("The process has not been started.");

        return this.processExited!.WaitAsync(cancellationToken);
    }

    public void Wait(CancellationToken cancellationToken)
    {
        if (!this.HasStarted)
            throw new InvalidOperationException("The process has not been started.");

        this.processExited!.Wait(cancellationToken);
    }

    public void Dispose()
    {
        if (!this.disposed)
        {
            // The read loops are cancelled and awaited before the channel they read is freed.
            this.cancelSource.Cancel();
            // processExited is a ContinueWith task that runs whatever the loops' outcome, so this
            // wait ends once the exit handler finishes. Its exceptions are ignored.
            try { this.processExited?.Wait(); } catch { }

            if (this.channel != 0)
            {
                this.session.Invoke(() => NativeMethods.libssh2_channel_free(this.channel), this.session.DisposeToken, default);
                this.channel = default;
            }

            this.cancelSource.Dispose();
            this.disposed = true;
        }
    }

    public void Terminate() => this.TerminateAsync(default).GetAwaiter().GetResult();

    public void Start()
    {
        if (this.HasStarted)
            throw new InvalidOperationException();

        this.StartInternalAsync(default).GetAwaiter().GetResult();
    }
    public Task StartAsync(CancellationToken cancellationToken)
    {
        if (this.HasStarted)
            throw new InvalidOperationException();

        return this.StartInternalAsync(cancellationToken);
    }

    /// <summary>
    /// Does nothing before start or after exit. If output ended without a pid line, the pid task is
    /// cancelled and this await throws.
    /// </summary>
    public async Task TerminateAsync(CancellationToken cancellationToken)
    {
        if (this.HasStarted && !this.HasExited)
        {
            int pid = await this.pidCompletionSource.Task.ConfigureAwait(false);
            // Because the script uses exec, the echoed shell pid is also the pid of the command,
            // so this targets the command itself.
            await this.session.ExecuteCommandAsync($"kill -9 {pid}", null, cancellationToken).ConfigureAwait(false);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (!this.disposed)
        {
            // The read loops are cancelled and awaited before the channel they read is freed.
            this.cancelSource.Cancel();
            try { if (this.processExited is not null) await this.processExited.ConfigureAwait(false); } catch { }

            if (this.channel != 0)
            {
                await this.session.InvokeAsync(() => NativeMethods.libssh2_channel_free(this.channel), this.session.DisposeToken, default).ConfigureAwait(false);
                this.channel = default;
            }

            this.cancelSource.Dispose();
            this.disposed = true;
        }
    }

    /// <summary>
    /// With FileName ls, WorkingDirectory /tmp and Arguments -l the result is sh -c 'echo PID:$$;
    /// cd "/tmp"; exec "ls" -l'. The single quotes pass $$ through to the inner sh, which prints
    /// its own pid.
    /// </summary>
    private string GetCommandText()
    {
        // always run a 'sh' command regardless of Windows or Unix
        var builder = new StringBuilder();

        builder.Append("sh -c 'echo PID:$$; ");
        if (!string.IsNullOrEmpty(this.startInfo.WorkingDirectory))
        {
            builder.Append("cd \"");
            builder.Append(EscapeQuoted(this.startInfo.WorkingDirectory));
            builder.Append("\"; ");
        }

        builder.Append("exec \"");
        builder.Append(EscapeQuoted(this.startInfo.FileName));
        builder.Append("\" ");

        // Arguments are shell words for the sh script; only their single quotes are escaped, so the
        // script gets the text as written and cannot end the outer sh -c quoting.
        if (!string.IsNullOrEmpty(this.startInfo.Arguments))
            builder.Append(this.startInfo.Arguments.Replace("'", "'\\''"));

        builder.Append('\'');

        return builder.ToString();
    }
    /// <summary>
    /// Prepares text for a double-quoted word inside the single-quoted script. A single quote
    /// becomes '\'' (close, literal quote, reopen). A double quote, backslash, dollar or backquote
    /// gets a backslash, so it"s becomes it\"s. Null yields an empty string.
    /// </summary>
    private static string EscapeQuoted(string? value)
    {
        var builder = new StringBuilder();
        foreach (char c in value ?? string.Empty)
        {
            if (c == '\'')
            {
                builder.Append("'\\''");
            }
            else
            {
                if (c is '"' or '\\' or '$' or '`')
                    builder.Append('\\');
                builder.Append(c);
            }
        }

        return builder.ToString();
    }
    private async Task StartInternalAsync(CancellationToken cancellationToken)
    {
        // Start is abandoned either by the caller's token or by disposal of the session.
        using var combined = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.session.DisposeToken);

        // Opens a plain "session" channel with libssh2's default window and packet sizes.
        this.channel = await this.session.InvokeHandleAsync(
            () => NativeMethods.libssh2_channel_open_ex(this.session.session, "session", (uint)"session".Length, NativeMethods.LIBSSH2_CHANNEL_WINDOW_DEFAULT, NativeMethods.LIBSSH2_CHANNEL_PACKET_DEFAULT, IntPtr.Zero, 0),
            combined.Token,
            default
        ).ConfigureAwait(false);

        try
        {
            // Cancellation is checked between the native steps, because a step already under way
            // is not interrupted here.
            combined.Token.ThrowIfCancellationRequested();
            if (this.startInfo.EnvironmentVariables is not null)
            {
                foreach (var pair in this.startInfo.EnvironmentVariables)
                {
                    // Each name and value is marshaled only for its own setenv call and freed at
                    // the end of the iteration. A null value is sent as an empty string.
                    using var name = new MarshaledString(pair.Key);
                    using var value = new MarshaledString(pair.Value ?? string.Empty);

                    await this.session.InvokeAsync(
                        () => NativeMethods.libssh2_channel_setenv_ex(this.channel, name.Pointer, name.Length, value.Pointer, value.Length),
                        combined.Token,
                        default
                    ).ConfigureAwait(false);
                }
            }

            combined.Token.ThrowIfCancellationRequested();
            using (var command = new MarshaledString(this.GetCommandText()))
            {
                await this.session.InvokeAsync(
                    () => NativeMethods.libssh2_channel_process_startup(this.channel, "exec", (uint)"exec".Length, command.Pointer, command.Length),
                    combined.Token,
                    default
                ).ConfigureAwait(false);

                // Stream 0 is the command's standard output and stream 1 its standard error. Each
                // loop runs on the thread pool with its own native buffer.
                var outputTask = Task.Run(() => this.CopyChannelStreamAsync(this.channel, 0, this.HandleOutputDataReceived));
                var errorTask = Task.Run(() => this.CopyChannelStreamAsync(this.channel, 1, this.HandleErrorDataReceived));
                this.allDataReceived = Task.WhenAll(outputTask, errorTask);

                // CancellationToken.None keeps the continuation from being skipped, so the exit
                // handler runs even when a loop faults or is cancelled.
                this.processExited = this.allDataReceived.ContinueWith(this.HandleProcessExited, CancellationToken.None);

                if (this.startInfo.RedirectStandardInput)
                    this.inputWriter = new SshWriter(this);

                // Start returns only after the pid line. If output ends without one, the exit
                // handler cancels this task, the await throws, and the catch below cleans up.
                await this.pidCompletionSource.Task.ConfigureAwait(false);
            }
        }
        catch
        {
            // On any failure the channel is freed and the state reset so a later Start can be
            // tried again. Start fails after the reads began only once the output has ended
            // without its pid line, so the exit handler, which still reads the channel, is waited
            // for first.
            try { if (this.processExited is not null) await this.processExited.ConfigureAwait(false); } catch { }

            if (this.channel != 0)
                await this.session.InvokeAsync(() => NativeMethods.libssh2_channel_free(this.channel), this.session.DisposeToken, default).ConfigureAwait(false);

            this.channel = default;
            this.allDataReceived = null;
            this.processExited = null;

            throw;
        }
    }

    private void HandleOutputDataReceived(string text)
    {
        // Only the first line of the form PID:<number> is taken; PID:4242 yields 4242 and is not
        // raised as output. Later matching lines, and every other line, go to OutputDataReceived.
        if (text is not null && text.StartsWith("PID:") && int.TryParse(text.AsSpan("PID:".Length), out int pid))
        {
            lock (this.pidLock)
            {
                if (!this.pidCompletionSource.Task.IsCompleted)
                {
                    // Continuations of the pid task run on another thread, not inline inside the read
                    // loop while the lock is held.
                    this.pidCompletionSource.TrySetResult(pid);
                    return;
                }
            }
        }

        this.OutputDataReceived?.Invoke(this, new ProcessDataReceivedEventArgs(text));
    }
    private void HandleErrorDataReceived(string text)
    {
        this.ErrorDataReceived?.Invoke(this, new ProcessDataReceivedEventArgs(text));
    }
    /// <summary>
    /// The parameter is the combined task of both read loops. It runs on a pool thread after both
    /// have ended.
    /// </summary>
    private void HandleProcessExited(Task outputTask)
    {
        lock (this.pidLock)
        {
            // Cancelling an unset pid keeps StartInternalAsync and TerminateAsync from waiting
            // forever when no pid line was seen.
            if (!this.pidCompletionSource.Task.IsCompleted)
                this.pidCompletionSource.TrySetCanceled();
        }

        // The exit status is read only after EOF on both streams and the remote side's close, which
        // follows the status; with no channel, or reads that failed (a lost connection) or were
        // cancelled, -1 stands for an unknown exit code.
        if (this.channel != 0 && outputTask.Status == TaskStatus.RanToCompletion)
        {
            // Blocks until the remote side closes the channel. The exit status arrives before that
            // close, so it can be read afterwards.
            this.session.Invoke(() => NativeMethods.libssh2_channel_wait_closed(this.channel), this.session.DisposeToken, default);
            // A command ended by a signal has no exit status (libssh2 gives 0): -1 stands for it.
            NativeMethods.libssh2_channel_get_exit_signal(this.channel, 0, out nint signalLength, 0, 0, 0, 0);
            this.ExitCode = signalLength == 0 ? NativeMethods.libssh2_channel_get_exit_status(this.channel) : -1;
        }
        else
            this.ExitCode = -1;

        // Raised on the continuation's thread after ExitCode is set, so handlers can read it.
        this.Exited?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reads one channel stream into a native 8192-byte buffer and feeds each chunk to a UTF-8 line
    /// decoder that calls dataReceived. The buffer is freed whatever way the loop ends.
    /// </summary>
    private async Task CopyChannelStreamAsync(nint channel, int stream, Action<string> dataReceived)
    {
        int read;

        nint buffer = Marshal.AllocHGlobal(8192);
        try
        {
            var decoder = new LineDecoder(dataReceived, Encoding.UTF8);
            while (true)
            {
                // Set by Dispose or DisposeAsync. The loop then throws, which leaves its task
                // cancelled, and the exit handler reports -1.
                this.cancelSource.Token.ThrowIfCancellationRequested();
                read = await this.session.InvokeAsync(() => NativeMethods.libssh2_channel_read_ex(channel, stream, buffer, new IntPtr(8192)), this.cancelSource.Token, default).ConfigureAwait(false);

                decoder.Write(buffer, read);

                // A read of zero or less ends the loop only once libssh2 reports EOF on the
                // channel; otherwise reading repeats.
                if (read <= 0)
                {
                    if (this.session.Invoke(() => NativeMethods.libssh2_channel_eof(channel), this.cancelSource.Token, default) != 0)
                        break;
                }
            }

            // Reached only on an EOF end, not when the loop throws.
            decoder.Flush();
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Sends text written by the caller to the command's standard input (stream 0 of the channel).
    /// Disposal sends EOF so the command sees its input end.
    /// </summary>
    private sealed class SshWriter : TextWriter
    {
        private readonly SshProcess process;
        private bool disposed;

        public SshWriter(SshProcess process) => this.process = process;
        public override Encoding Encoding { get; } = PrivobexLib.UTF8Encoding;

        /// <summary>
        /// Null or empty strings send nothing and make no native call.
        /// </summary>
        public override void Write(string? value)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            if (!string.IsNullOrEmpty(value))
            {
                using var buffer = new MarshaledString(value);
                this.Write(buffer.Pointer, buffer.Length);
            }
        }
        /// <summary>
        /// Single characters and char ranges are turned into strings and go through the same
        /// marshaling path.
        /// </summary>
        public override void Write(char value) => this.Write(value.ToString());
        public override void Write(char[]? buffer, int index, int count) => this.Write(new string(buffer, index, count));

        public override async Task WriteAsync(string? value)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);

            if (!string.IsNullOrEmpty(value))
            {
                using var buffer = new MarshaledString(value);
                await this.WriteAsync(buffer.Pointer, buffer.Length).ConfigureAwait(false);
            }
        }
        public override Task WriteAsync(char value) => this.WriteAsync(value.ToString());
        public override Task WriteAsync(char[]? buffer, int index, int count) => this.WriteAsync(new string(buffer, index, count));

        /// <summary>
        /// Sends EOF only once. base.Dispose then calls Dispose(true), which sees disposed already
        /// set and sends nothing again.
        /// </summary>
        public async ValueTask DisposeAsync() // net48: Stream and TextWriter have no DisposeAsync to override
        {
            if (!this.disposed)
            {
                await this.process.session.InvokeAsync(() => NativeMethods.libssh2_channel_send_eof(this.process.channel), this.process.session.DisposeToken, default).ConfigureAwait(false);
                this.disposed = true;
            }

            base.Dispose(); // net48: TextWriter has no DisposeAsync
        }
        /// <summary>
        /// EOF is sent only on explicit disposal, not when called from a finalizer (disposing
        /// false).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                    this.process.session.Invoke(() => NativeMethods.libssh2_channel_send_eof(this.process.channel), this.process.session.DisposeToken, default);

                this.disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// libssh2_channel_write_ex may take fewer bytes than asked (one packet at most), so the
        /// rest is written in turn until the whole buffer is sent.
        /// </summary>
        private void Write(nint buffer, uint length)
        {
            for (uint written = 0; written < length;)
            {
                written += (uint)this.process.session.Invoke(
                    () => NativeMethods.libssh2_channel_write_ex(this.process.channel, 0, nint.Add(buffer, (int)written), new IntPtr(unchecked((int)(length - written)))),
                    this.process.session.DisposeToken,
                    default
                );
            }
        }
        /// <summary>
        /// The same partial-write loop as the synchronous Write, awaiting each native call in turn.
        /// </summary>
        private async Task WriteAsync(nint buffer, uint length)
        {
            for (uint written = 0; written < length;)
            {
                written += (uint)await this.process.session.InvokeAsync(
                    () => NativeMethods.libssh2_channel_write_ex(this.process.channel, 0, nint.Add(buffer, (int)written), new IntPtr(unchecked((int)(length - written)))),
                    this.process.session.DisposeToken,
                    default
                ).ConfigureAwait(false);
            }
        }
    }
}
