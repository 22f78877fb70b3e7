using Privobex.Extensibility;
using Privobex.Serialization;

namespace Privobex.Agents.Commands;

/// <summary>
/// Runs a <see cref="RemoteJob"/> on the agent. The job travels as its type name and its own
/// serialized fields; what the agent's copy posts comes back as progress data to the caller's copy.
/// </summary>
[AgentCommand(AgentCommandType.ExecuteJob)]
internal sealed class ExecuteJobCommand : AgentCommand<object>
{
    public ExecuteJobCommand()
    {
    }
    public ExecuteJobCommand(RemoteJob job)
    {
        this.Job = job ?? throw new ArgumentNullException(nameof(job));
    }

    /// <summary>On the agent: the jobs running, by command id, for <see cref="CancelJobCommand"/>.</summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, CancellationTokenSource> running = new();

    public RemoteJob Job { get; private set; }

    private CancellationTokenSource cancellation;

    /// <summary>Registers the job as it arrives, so a cancel sent right after it finds it.</summary>
    internal override void OnReceived()
    {
        this.cancellation = new CancellationTokenSource();
        running[this.Id.GetValueOrDefault()] = this.cancellation;
    }
    public override async Task<object> GetResponseAsync()
    {
        this.Job.PostData = data => this.ProgressSink?.Invoke(data);
        var id = this.Id.GetValueOrDefault();
        // Not disposed: a cancel may still be running its callbacks when the job ends.
        var cancellation = this.cancellation ?? new CancellationTokenSource();
        try
        {
            return await this.Job.ExecuteAsync(cancellation.Token).ConfigureAwait(false);
        }
        finally
        {
            running.TryRemove(id, out _);
        }
    }
    internal static void Cancel(Guid id)
    {
        if (running.TryGetValue(id, out var cancellation))
            cancellation.Cancel();
    }
    public override void SerializeResponse(Stream stream, object result) => this.Job.SerializeResponse(stream, result);
    public override object DeserializeResponse(Stream stream) => this.Job.DeserializeResponse(stream);
    public override void ProcessData(Stream stream) => this.Job.NotifyDataReceived(stream);

    protected override void Serialize(Stream stream)
    {
        var type = this.Job.GetType();
        using (var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true))
            writer.Write(type.FullName + "," + type.Assembly.GetName().Name);

        using var data = new MemoryStream();
        this.Job.Serialize(data);
        SlimBinaryFormatter.WriteLength(stream, (int)data.Length);
        data.Position = 0;
        data.CopyTo(stream);
    }
    protected override void Deserialize(Stream stream)
    {
        string typeName;
        using (var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true))
            typeName = reader.ReadString();

        var job = (RemoteJob)Activator.CreateInstance(PrivobexExtensionsManager.GetPossiblyExtensibleType(typeName), true);
        var data = new byte[SlimBinaryFormatter.ReadLength(stream)];
        if (stream.ReadBlock(data, 0, data.Length) != data.Length)
            throw new EndOfStreamException();
        job.Deserialize(new MemoryStream(data, false));
        this.Job = job;
    }
}
