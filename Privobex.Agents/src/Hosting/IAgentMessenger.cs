namespace Privobex.Agents.Hosting;

/// <summary>Carries whole messages between a hosted agent process and its host.</summary>
internal interface IAgentMessenger : IDisposable
{
    /// <summary>
    /// Returns the next message; <see cref="Stream.Null"/> when the agent side ends the exchange, null
    /// when the host has quit.
    /// </summary>
    Task<Stream> GetNextMessageAsync();
    /// <summary>Sends one message made of a header followed by the rest of the payload stream.</summary>
    Task SendMessageAsync(ReadOnlyMemory<byte> header, Stream payload);
}
