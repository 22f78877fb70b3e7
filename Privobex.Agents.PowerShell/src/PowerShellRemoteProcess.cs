/*
 * Runs a process through a PowerShell session and surfaces it as an IRemoteProcess. Start queues
 * the process script with its parameters, subscribes to the session host's log, and invokes the
 * script; the first object the script outputs is taken as the process id. Output lines, stream
 * completion and the exit code arrive as warning-level host messages with short prefixes, which
 * Host_MessageLogged turns into events and task completions. Exited is raised, and waits finish,
 * only after both output streams report completion and the exit code has arrived. Redirected
 * standard input is written by running a script on the same session.
 */
using System.Management.Automation;
using Privobex.Diagnostics;

#nullable disable

namespace Privobex.Agents.PowerShell;

internal sealed class PowerShellRemoteProcess : IRemoteProcess
{
    private readonly PowerShellAgentClient client;
    private readonly RemoteProcessStartInfo startInfo;
    /// <summary>
    /// Receives the objects the process script outputs; its first item is read as the process id.
    /// </summary>
    private readonly PSDataCollection<PSObject> output = [];
    private readonly TaskCompletionSource allOutputReceived = new();
    private readonly TaskCompletionSource allErrorReceived = new();
    private readonly TaskCompletionSource<int> processExited = new();
    /// <summary>
    /// Started in the constructor, so it exists before Start; it completes only when all three
    /// sources above are set.
    /// </summary>
    private readonly Task exitedWithAllOutput;
    private AgentPowerShellSession session;
    private PowerShellWriter stdinWriter;
    private bool disposed;

    public PowerShellRemoteProcess(PowerShellAgentClient client, RemoteProcessStartInfo startInfo)
    {
        this.client = client;
        this.startInfo = startInfo;
        this.exitedWithAllOutput = this.WaitForExitAsync();
    }

    public event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
    public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;
    public event EventHandler Exited;

    /// <summary>
    /// Null until an "X:" message has set the exit code.
    /// </summary>
    public int? ExitCode => this.processExited.Task.IsCompleted ? this.processExited.Task.Result : null;
    /// <summary>
    /// Until Start has run with redirected input, writes go to TextWriter.Null and are dropped.
    /// </summary>
    public TextWriter StandardInput => this.stdinWriter ?? TextWriter.Null;

    private int? Id => this.output.FirstOrDefault()?.BaseObject as int?;

    public void Start()
    {
        this.StartInternal();
        this.session.PowerShell.Invoke<PSObject>(null, this.output);

        if (this.startInfo.RedirectStandardInput)
        {
            this.stdinWriter = new(this);
        }
    }
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        this.StartInternal();
        await this.session.PowerShell.InvokeAsync<PSObject, PSObject>(null, this.output).ConfigureAwait(false);

        if (this.startInfo.RedirectStandardInput)
        {
            this.stdinWriter = new(this);
        }
    }
    private void StartInternal()
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        this.session = this.client.GetPowerShell();
        this.session.PowerShell.AddScript(Scripts.ExecuteProcess);
        this.session.PowerShell.AddParameter("fileName", this.startInfo.FileName);
        this.session.PowerShell.AddParameter("arguments", this.startInfo.Arguments ?? string.Empty);
        this.session.PowerShell.AddParameter("workingDirectory", AH.CoalesceString(this.startInfo.WorkingDirectory, this.client.TempPath));
        this.session.PowerShell.AddParameter("redirectInput", this.startInfo.RedirectStandardInput);

        // Subscribed before Start invokes the script, so messages the script logs during that run
        // are received.
        this.session.Host.MessageLogged += this.Host_MessageLogged;
    }

    public void Terminate() => this.TerminateAsync(CancellationToken.None).GetAwaiter().GetResult();
    public async Task TerminateAsync(CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);

        // With no id yet (before Start, or before the script has output one) nothing is stopped;
        // the stop runs through the client rather than this process's session.
        if (this.Id is { } id)
        {
            await this.client.ExecuteCmdLetAsync("Stop-Process", new KeyValuePair<string, object>("Id", id)).ConfigureAwait(false);
        }
    }

    public void Dispose()
    {
        if (!this.disposed)
        {
            // A process that was never started has no session, so only the flag is set.
            if (this.session is not null)
            {
                this.session.PowerShell.Commands.Clear();
                this.session.PowerShell.AddScript(Scripts.DisposeProcess);
                this.session.PowerShell.InvokeInternalSync();

                this.session.Dispose();
            }

            this.disposed = true;
        }
    }
    public async ValueTask DisposeAsync()
    {
        if (!this.disposed)
        {
            if (this.session is not null)
            {
                this.session.PowerShell.Commands.Clear();
                this.session.PowerShell.AddScript(Scripts.DisposeProcess);
                await this.session.PowerShell.InvokeInternalAsync().ConfigureAwait(false);

                this.session.Dispose();
            }

            this.disposed = true;
        }
    }

    public void Wait(CancellationToken cancellationToken) => this.WaitAsync(cancellationToken).GetAwaiter().GetResult();
    public async Task WaitAsync(CancellationToken cancellationToken)
    {
        TaskCompletionSource tcs = new();
        // Cancellation only ends the wait by completing tcs; the remote process is not stopped.
        var ctr = cancellationToken.Register(() => tcs.TrySetResult());
        try
        {
            var result = await Task.WhenAny(this.exitedWithAllOutput, tcs.Task).ConfigureAwait(false);
            // If the token won the race, the wait reports cancellation instead of returning.
            if (result != this.exitedWithAllOutput)
            {
                throw new TaskCanceledException();
            }
        }
        finally
        {
            ctr.Dispose();
        }
    }

    private async Task WaitForExitAsync()
    {
        // Requiring all three means a process whose exit code arrives before its output is fully
        // delivered does not raise Exited early.
        await Task.WhenAll(this.allOutputReceived.Task, this.allErrorReceived.Task, this.processExited.Task).ConfigureAwait(false);
        this.Exited?.Invoke(this, EventArgs.Empty);
    }

    private void OnOutputDataReceived(ProcessDataReceivedEventArgs e) => this.OutputDataReceived?.Invoke(this, e);
    private void OnErrorDataReceived(ProcessDataReceivedEventArgs e) => this.ErrorDataReceived?.Invoke(this, e);

    private void Host_MessageLogged(object sender, LogMessageEventArgs e)
    {
        // The script reports through warnings: "O:text" is a stdout line, "E:text" a stderr line,
        // ":O:COMPLETE" and ":E:COMPLETE" end each stream, and "X:3" gives exit code 3. Other
        // warnings are ignored.
        if (e.Level == MessageLevel.Warning)
        {
            if (e.Message.StartsWith("O:"))
            {
                this.OnOutputDataReceived(new(e.Message[2..]));
            }
            else if (e.Message.StartsWith("E:"))
            {
                this.OnErrorDataReceived(new(e.Message[2..]));
            }
            else if (e.Message == ":O:COMPLETE")
            {
                // The completion markers begin with a colon, so the "O:" and "E:" prefix checks
                // above never catch them. Each completion is set in a separate task because these
                // sources are created without asynchronous continuations, so continuations such as
                // the Exited handlers would otherwise run inside the host's logging callback.
                _ = System.Threading.Tasks.Task.Factory.StartNew(this.allOutputReceived.TrySetResult);
            }
            else if (e.Message == ":E:COMPLETE")
            {
                _ = System.Threading.Tasks.Task.Factory.StartNew(this.allErrorReceived.TrySetResult);
            }
            else if (e.Message.StartsWith("X:"))
            {
                // Parses the text after "X:" as the exit code, e.g. "X:0" completes processExited
                // with 0.
                _ = System.Threading.Tasks.Task.Factory.StartNew(() => this.processExited.TrySetResult(int.Parse(e.Message[2..])));
            }
        }
    }

    /// <summary>
    /// Sends stdin text through the owning process's session; it is only created after Start when
    /// input is redirected, so the session is set by then.
    /// </summary>
    private sealed class PowerShellWriter(PowerShellRemoteProcess process) : TextWriter
    {
        private bool disposed;

        public override System.Text.Encoding Encoding => PrivobexLib.UTF8Encoding;

        /// <summary>
        /// Each single char becomes its own script run.
        /// </summary>
        public override void Write(char value) => this.Write(value.ToString());
        public override Task WriteAsync(char value) => this.WriteAsync(value.ToString());
        public override void Write(char[] buffer, int index, int count)
        {
            if (count == 0)
                return;

            this.Write(new string(buffer, index, count));
        }
        /// <summary>
        /// Null or empty strings make no remote call.
        /// </summary>
        public override void Write(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                process.session.PowerShell.Commands.Clear();
                process.session.PowerShell.AddScript(Scripts.WriteToStdin);
                process.session.PowerShell.AddParameter("text", value);
                process.session.PowerShell.InvokeInternalSync().ThrowIfAnyErrors();
            }
        }
        public override Task WriteAsync(char[] buffer, int index, int count)
        {
            if (count == 0)
                return Task.CompletedTask;

            return this.WriteAsync(new string(buffer, index, count));
        }
        public override async Task WriteAsync(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                process.session.PowerShell.Commands.Clear();
                process.session.PowerShell.AddScript(Scripts.WriteToStdin);
                process.session.PowerShell.AddParameter("text", value);
                var result = await process.session.PowerShell.InvokeInternalAsync().ConfigureAwait(false);
                result.ThrowIfAnyErrors();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    process.session.PowerShell.Commands.Clear();
                    // Disposes the remote $stdin object through the same session.
                    process.session.PowerShell.AddScript("$stdin.Dispose()");
                    process.session.PowerShell.InvokeInternalSync();
                }
                this.disposed = true;
            }
            base.Dispose(disposing);
        }
        public async ValueTask DisposeAsync() // net48: Stream and TextWriter have no DisposeAsync to override
        {
            if (!this.disposed)
            {
                process.session.PowerShell.Commands.Clear();
                process.session.PowerShell.AddScript("$stdin.Dispose()");
                await process.session.PowerShell.InvokeInternalAsync().ConfigureAwait(false);
                this.disposed = true;
            }
            // Calls Dispose(true), which finds disposed already set and skips a second
            // $stdin.Dispose() run.
            base.Dispose(); // net48: TextWriter has no DisposeAsync
        }
    }
}
