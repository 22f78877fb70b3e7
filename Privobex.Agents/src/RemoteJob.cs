using Privobex.Diagnostics;

namespace Privobex.Agents;

/// <summary>
/// Work sent to an agent and run there. A job serializes its own fields and response; while it
/// runs on the agent it can post data and log messages back to the caller's copy of the job,
/// which raises them as <see cref="DataReceived"/> and <see cref="MessageLogged"/>.
/// </summary>
public abstract class RemoteJob : ILogger, IDisposable
{
    private const byte DataPacket = 0;
    private const byte LogPacket = 1;

    /// <summary>Raised on the caller's side for each message the job logs.</summary>
    public event EventHandler<LogMessageEventArgs> MessageLogged;

    /// <summary>Set by the executer on the agent's copy of the job: carries posted packets back to the caller.</summary>
    public Action<byte[]> PostData { get; set; }

    public abstract Task<object> ExecuteAsync(CancellationToken cancellationToken);
    public abstract void Serialize(Stream stream);
    public abstract void Deserialize(Stream stream);
    public abstract void SerializeResponse(Stream stream, object result);
    public abstract object DeserializeResponse(Stream stream);

    /// <summary>Logs on the caller's side, or, on the agent, posts the message back to the caller.</summary>
    public void Log(MessageLevel level, string message)
    {
        var post = this.PostData;
        if (post == null)
        {
            this.MessageLogged?.Invoke(this, new LogMessageEventArgs(level, message));
            return;
        }

        var text = PrivobexLib.UTF8Encoding.GetBytes(message ?? string.Empty);
        var packet = new byte[text.Length + 2];
        packet[0] = LogPacket;
        packet[1] = (byte)level;
        text.CopyTo(packet, 2);
        post(packet);
    }
    /// <summary>Called on the caller's side with a packet the agent's copy posted.</summary>
    public void NotifyDataReceived(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var packet = buffer.ToArray();
        if (packet.Length == 0)
            return;

        if (packet[0] == LogPacket && packet.Length >= 2)
            this.MessageLogged?.Invoke(this, new LogMessageEventArgs((MessageLevel)packet[1], PrivobexLib.UTF8Encoding.GetString(packet, 2, packet.Length - 2)));
        else
            this.DataReceived(packet.Skip(1).ToArray());
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Sends data from the agent's copy of the job to the caller's copy.</summary>
    protected void Post(byte[] data)
    {
        var packet = new byte[(data?.Length ?? 0) + 1];
        packet[0] = DataPacket;
        data?.CopyTo(packet, 1);
        this.PostData?.Invoke(packet);
    }
    /// <summary>Receives, on the caller's side, data posted by the agent's copy.</summary>
    protected virtual void DataReceived(byte[] data)
    {
    }
    /// <summary>Receives, on the agent, data the caller sent to the running job.</summary>
    protected internal virtual Task ProcessDataReceivedFromClientAsync(byte[] data) => Task.CompletedTask;
    protected virtual void Dispose(bool disposing)
    {
    }
}
