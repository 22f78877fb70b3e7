using System.Buffers.Binary;

namespace Privobex.Agents.Hosting;

/// <summary>
/// The agent side of a hosted agent (started by <see cref="ScriptableRemoteAgentHost"/>): reads
/// commands from its messenger, runs each one, and replies with final (code 0) and progress
/// (code 1) messages keyed by the command's id.
/// </summary>
/// <remarks>
/// Messages from the host are an Int32 message type code followed by the serialized command.
/// Replies are code 0, the 16-byte id, a status byte (0 = success, followed by the response;
/// otherwise an error message and details), or code 1, the id and the progress data.
/// </remarks>
public static class HostedAgentProcess
{
    public static string TempPath { get; private set; }
    public static string ExtensionsPath { get; private set; }
    public static string ExtensionCachePath { get; private set; }
    public static string ExtensionsTempPath { get; private set; }

    /// <summary>
    /// Parses --messenger=, --tempPath=, --extensionsPath= and --extensionCachePath=, calls
    /// <paramref name="initialize"/>, then serves commands until the host quits. Returns the exit code.
    /// </summary>
    public static int Run(string[] args, Action initialize)
    {
        var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var arg in args ?? [])
        {
            var text = arg.Trim('"');
            if (!text.StartsWith("--", StringComparison.Ordinal))
                continue;
            var index = text.IndexOf('=');
            if (index > 2)
                options[text.Substring(2, index - 2)] = text.Substring(index + 1);
        }

        options.TryGetValue("tempPath", out var tempPath);
        options.TryGetValue("extensionsPath", out var extensionsPath);
        options.TryGetValue("extensionCachePath", out var extensionCachePath);
        TempPath = tempPath ?? Path.GetTempPath();
        ExtensionsPath = extensionsPath;
        ExtensionCachePath = extensionCachePath;
        ExtensionsTempPath = extensionCachePath ?? Path.Combine(TempPath, "ExtTemp");

        options.TryGetValue("messenger", out var messengerName);
        using IAgentMessenger messenger = (messengerName ?? "CONSOLE").ToUpperInvariant() switch
        {
            "CONSOLE" => new ConsoleMessenger(),
            var other => new SharedMemoryMessenger(other)
        };

        try
        {
            initialize?.Invoke();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Agent initialization failed: " + ex);
            return 1;
        }

        return ServeAsync(messenger).GetAwaiter().GetResult();
    }

    internal static async Task<int> ServeAsync(IAgentMessenger messenger)
    {
        var running = new List<Task>();
        while (true)
        {
            var message = await messenger.GetNextMessageAsync().ConfigureAwait(false);
            if (message == null || message == Stream.Null)
                break;

            running.Add(Task.Run(() => ExecuteAsync(messenger, message)));
            running.RemoveAll(t => t.IsCompleted);
        }

        await Task.WhenAll(running).ConfigureAwait(false);
        return 0;
    }

    private static async Task ExecuteAsync(IAgentMessenger messenger, Stream message)
    {
        var id = Guid.Empty;
        try
        {
            var typeCode = message.ReadInt32();
            var command = AgentCommand.Create(typeCode) ?? throw new AgentConnectionException(AgentConnectionError.InvalidMessageType, $"Unknown command type {typeCode}.");
            command.DeserializeInternal(message);
            id = command.Id.GetValueOrDefault();

            command.ProgressSink = data => SendAsync(messenger, 1, id, null, new MemoryStream(data, false)).GetAwaiter().GetResult();

            using var response = new MemoryStream();
            await command.RunAsync(response).ConfigureAwait(false);
            response.Position = 0;
            await SendAsync(messenger, 0, id, 0, response).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            var error = new MemoryStream();
            using (var writer = new BinaryWriter(error, PrivobexLib.UTF8Encoding, true))
            {
                writer.Write(ex.Message ?? ex.GetType().Name);
                writer.Write(ex.ToString());
            }
            error.Position = 0;
            await SendAsync(messenger, 0, id, 1, error).ConfigureAwait(false);
        }
    }

    private static Task SendAsync(IAgentMessenger messenger, int typeCode, Guid id, byte? status, Stream payload)
    {
        var header = new byte[status.HasValue ? 21 : 20];
        BinaryPrimitives.WriteInt32LittleEndian(header, typeCode);
        id.ToByteArray().CopyTo(header, 4);
        if (status.HasValue)
            header[20] = status.Value;
        return messenger.SendMessageAsync(header, payload);
    }
}
