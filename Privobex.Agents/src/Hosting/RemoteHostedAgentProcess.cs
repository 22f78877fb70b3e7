using System.Buffers.Binary;
using System.Collections.Concurrent;
using Privobex.Agents.Commands;
using Privobex.Agents.Connections;

namespace Privobex.Agents.Hosting;

/// <summary>
/// The host side of a hosted agent started through a process service: commands go to the agent's
/// standard input and replies come back on its standard output, both as
/// <see cref="ConsoleMessenger"/> frames (an Int32 length and the payload, written as hex; the
/// agent ends each output line after at most 4,096 hex characters).
/// </summary>
public sealed class RemoteHostedAgentProcess : IRemoteJobExecuter, IRemoteMethodExecuter, IDisposable
{
    private readonly ConcurrentDictionary<Guid, PendingRequestMessage> pendingRequests = new();
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private readonly MemoryStream incoming = new();
    private readonly object incomingLock = new();
    private Exception failure;
    private bool disposed;

    public RemoteHostedAgentProcess(IRemoteProcess process)
    {
        this.Process = process ?? throw new ArgumentNullException(nameof(process));
        this.Process.OutputDataReceived += this.Process_OutputDataReceived;
        this.Process.ErrorDataReceived += this.Process_ErrorDataReceived;
        this.Process.Exited += this.Process_Exited;
        this.Process.Start();
    }

    /// <summary>Raised for each line the agent writes to standard error.</summary>
    public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;

    public IRemoteProcess Process { get; }

    /// <summary>
    /// Runs a job in the hosted agent. Cancelling cancels the job there, and the call ends, cancelled,
    /// once the agent has ended the job.
    /// </summary>
    public async Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
    {
        if (job == null)
            throw new ArgumentNullException(nameof(job));

        var command = new ExecuteJobCommand(job) { Id = Guid.NewGuid() };
        var reply = this.ExecuteCommandAsync(command, CancellationToken.None);
        using (cancellationToken.Register(() => _ = this.ExecuteCommandAsync(new CancelJobCommand { JobId = command.Id.Value }, CancellationToken.None).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted)))
        {
            try
            {
                return await reply.ConfigureAwait(false);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }
    }
    /// <summary>Calls a method in the hosted agent (awaiting it there when it returns a task) and returns its result.</summary>
    Task<object> IRemoteMethodExecuter.InvokeMethodAsync(System.Reflection.MethodBase method, object instance, object[] parameters) => this.InvokeMethodAsync(method, instance, parameters);
    public Task<object> InvokeMethodAsync(System.Reflection.MethodBase method, object instance, object[] arguments, CancellationToken cancellationToken = default)
    {
        if (method == null)
            throw new ArgumentNullException(nameof(method));

        return this.ExecuteJobAsync(new RemoteMethodJob(method, instance, arguments), cancellationToken);
    }

    public void Dispose()
    {
        if (this.disposed)
            return;
        this.disposed = true;

        try
        {
            if (this.Process.ExitCode == null)
            {
                // A negative length tells the agent the host has quit.
                this.WriteFrameAsync(BitConverter.GetBytes(-1), null).GetAwaiter().GetResult();
                this.Process.StandardInput.Close();
                using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                this.Process.WaitAsync(wait.Token).GetAwaiter().GetResult();
            }
        }
        catch
        {
        }

        this.Fail(new ObjectDisposedException(nameof(RemoteHostedAgentProcess)));
        this.Process.Dispose();
        this.sendLock.Dispose();
    }

    internal async Task<object> ExecuteCommandAsync(AgentCommand command, CancellationToken cancellationToken)
    {
        if (this.failure != null)
            throw this.failure;

        var id = command.Id ??= Guid.NewGuid();
        var pending = new PendingRequestMessage(id, command);
        using var body = new MemoryStream();
        body.Write(BitConverter.GetBytes(((AgentCommandAttribute)Attribute.GetCustomAttribute(command.GetType(), typeof(AgentCommandAttribute))).MessageTypeCode), 0, 4);
        command.SerializeInternal(body);

        this.pendingRequests[id] = pending;
        try
        {
            using (cancellationToken.Register(() => pending.CompletionSource.TrySetCanceled()))
            {
                var length = new byte[4];
                BinaryPrimitives.WriteInt32LittleEndian(length, (int)body.Length);
                await this.WriteFrameAsync(length, body.ToArray()).ConfigureAwait(false);
                return await pending.CompletionSource.Task.ConfigureAwait(false);
            }
        }
        finally
        {
            this.pendingRequests.TryRemove(id, out _);
        }
    }

    private async Task WriteFrameAsync(byte[] length, byte[] payload)
    {
        await this.sendLock.WaitAsync().ConfigureAwait(false);
        try
        {
            var text = new char[(length.Length + (payload?.Length ?? 0)) * 2];
            ConsoleMessenger.CopyHex(length, text);
            if (payload != null)
            {
                var rest = new char[payload.Length * 2];
                ConsoleMessenger.CopyHex(payload, rest);
                rest.CopyTo(text, length.Length * 2);
            }

            var input = this.Process.StandardInput;
            await input.WriteAsync(text, 0, text.Length).ConfigureAwait(false);
            await input.FlushAsync().ConfigureAwait(false);
        }
        finally
        {
            this.sendLock.Release();
        }
    }

    private void Process_OutputDataReceived(object sender, ProcessDataReceivedEventArgs e)
    {
        var line = e.Data?.Trim();
        if (string.IsNullOrEmpty(line) || line.Length % 2 != 0)
            return;

        var bytes = new byte[line.Length / 2];
        try
        {
            ConsoleMessenger.CopyHex(line, bytes);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Not messenger output (for example a runtime banner).
            return;
        }

        lock (this.incomingLock)
        {
            this.incoming.Position = this.incoming.Length;
            this.incoming.Write(bytes, 0, bytes.Length);
            this.ProcessFrames();
        }
    }
    private void ProcessFrames()
    {
        var buffer = this.incoming.GetBuffer();
        var available = (int)this.incoming.Length;
        var offset = 0;
        while (available - offset >= 4)
        {
            var length = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset));
            if (length <= 0)
            {
                offset += 4;
                this.Fail(new AgentConnectionException(AgentConnectionError.ConnectionClosed, "The hosted agent has exited."));
                continue;
            }
            if (available - offset - 4 < length)
                break;

            var typeCode = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset + 4));
            var data = new MemoryStream(buffer.AsSpan(offset + 8, length - 4).ToArray(), false);
            offset += 4 + length;
            try
            {
                CommandResponseProcessor.ProcessReceivedMessage(this.pendingRequests, typeCode, data);
            }
            catch (Exception ex)
            {
                this.Fail(ex);
            }
        }

        var remaining = available - offset;
        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
        this.incoming.SetLength(remaining);
    }
    private void Process_ErrorDataReceived(object sender, ProcessDataReceivedEventArgs e) => this.ErrorDataReceived?.Invoke(this, e);
    private void Process_Exited(object sender, EventArgs e)
    {
        this.Fail(new AgentConnectionException(AgentConnectionError.ConnectionClosed, $"The hosted agent exited with code {this.Process.ExitCode}."));
    }
    private void Fail(Exception exception)
    {
        this.failure ??= exception;
        foreach (var pending in this.pendingRequests.Values)
            pending.CompletionSource.TrySetException(exception);
    }
}
