namespace Privobex.Agents.Hosting;

/// <summary>
/// Messenger over named shared memory, used by hosts that start the agent on the same Windows
/// machine. This build's hosts start agents through a process service and use
/// <see cref="ConsoleMessenger"/>, so selecting it is reported as unsupported.
/// </summary>
internal sealed class SharedMemoryMessenger : IAgentMessenger
{
    public SharedMemoryMessenger(string name)
    {
        throw new PlatformNotSupportedException("The shared-memory messenger (" + name + ") is not available; use --messenger=CONSOLE.");
    }

    public Task<Stream> GetNextMessageAsync() => throw new ObjectDisposedException(nameof(SharedMemoryMessenger));
    public Task SendMessageAsync(ReadOnlyMemory<byte> header, Stream payload) => throw new ObjectDisposedException(nameof(SharedMemoryMessenger));
    public void Dispose()
    {
    }
}
