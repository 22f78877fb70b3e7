namespace Privobex.Agents;

/// <summary>
/// A process on an agent. Output arrives line by line through the events; Exited follows the last
/// line.
/// </summary>
public interface IRemoteProcess : IDisposable, IAsyncDisposable
{
    event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;
    event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;
    event EventHandler Exited;

    /// <summary>Null until the process has exited.</summary>
    int? ExitCode { get; }
    TextWriter StandardInput { get; }

    void Start();
    Task StartAsync(CancellationToken cancellationToken);
    void Wait(CancellationToken cancellationToken);
    Task WaitAsync(CancellationToken cancellationToken);
    void Terminate();
    Task TerminateAsync(CancellationToken cancellationToken);
}
