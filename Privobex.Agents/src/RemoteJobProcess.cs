namespace Privobex.Agents;

/// <summary>
/// A process on a Privobex agent, run there as a <see cref="ProcessJob"/>: its output lines come
/// back as the job's posted data and its exit code as the job's result. Terminating cancels the job,
/// which ends the process on the agent.
/// </summary>
internal sealed class RemoteJobProcess(IRemoteJobExecuter executer, RemoteProcessStartInfo startInfo) : IRemoteProcess
{
    private readonly CancellationTokenSource cancellation = new();
    private Task job;

    public event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
    public event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;
    public event EventHandler Exited;

    public int? ExitCode { get; private set; }
    /// <summary>Jobs carry no standard input: always null.</summary>
    public TextWriter StandardInput => null;

    public void Start()
    {
        if (this.job != null)
            throw new InvalidOperationException("The process has already been started.");
        if (startInfo.RedirectStandardInput)
            throw new NotSupportedException("Standard input can't be sent to a process on this agent.");

        var job = new ProcessJob
        {
            FileName = startInfo.FileName,
            Arguments = startInfo.Arguments,
            WorkingDirectory = startInfo.WorkingDirectory,
            OutputFileName = startInfo.OutputFileName,
            UseUTF8ForStandardOutput = startInfo.UseUTF8ForStandardOutput,
            UseUTF8ForStandardError = startInfo.UseUTF8ForStandardError,
            EnvironmentVariables = new Dictionary<string, string>(startInfo.EnvironmentVariables)
        };
        job.OutputDataReceived += (s, e) => this.OutputDataReceived?.Invoke(this, e);
        job.ErrorDataReceived += (s, e) => this.ErrorDataReceived?.Invoke(this, e);
        this.job = this.RunAsync(job);
    }
    public Task StartAsync(CancellationToken cancellationToken)
    {
        this.Start();
        return Task.CompletedTask;
    }
    public void Wait(CancellationToken cancellationToken) => this.WaitAsync(cancellationToken).GetAwaiter().GetResult();
    public async Task WaitAsync(CancellationToken cancellationToken)
    {
        var job = this.job ?? throw new InvalidOperationException("The process has not been started.");
        var cancelled = new TaskCompletionSource<object>();
        using (cancellationToken.Register(() => cancelled.TrySetCanceled()))
            await (await Task.WhenAny(job, cancelled.Task).ConfigureAwait(false)).ConfigureAwait(false);
    }
    public void Terminate() => this.cancellation.Cancel();
    public Task TerminateAsync(CancellationToken cancellationToken)
    {
        this.Terminate();
        return Task.CompletedTask;
    }
    public void Dispose()
    {
        if (this.job != null && this.ExitCode == null)
            this.cancellation.Cancel();
        this.cancellation.Dispose();
    }
    public ValueTask DisposeAsync()
    {
        this.Dispose();
        return default;
    }

    private async Task RunAsync(ProcessJob job)
    {
        try
        {
            this.ExitCode = (int)await executer.ExecuteJobAsync(job, this.cancellation.Token).ConfigureAwait(false);
        }
        finally
        {
            this.Exited?.Invoke(this, EventArgs.Empty);
        }
    }
}
