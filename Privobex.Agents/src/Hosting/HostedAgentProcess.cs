using System.Net;

namespace Privobex.Agents.Hosting;

/// <summary>
/// The agent program's process: a hosted agent (started by <see cref="ScriptableRemoteAgentHost"/>)
/// reads commands from its messenger, runs each one, and replies with final (code 0) and progress
/// (code 1) messages keyed by the command's id; a TCP agent serves the same commands to the
/// servers that dial it (<see cref="HostedAgentListener"/>).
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

    /// <summary>The appSettings keys of settings whose key is not "Agent." and the argument's name.</summary>
    private static readonly Dictionary<string, string> SettingKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["tempPath"] = "Core.BaseWorkingDirectory",
        ["extensionsPath"] = "Agent.AgentExtensionsPath"
    };

    /// <summary>
    /// Parses --messenger=, --tempPath=, --extensionsPath= and --extensionCachePath=, calls
    /// <paramref name="initialize"/>, then serves commands until the host quits. Returns the exit code.
    /// Without --messenger= the process is a TCP agent: it listens on --listenAddress= and --port=
    /// for servers, with messages AES-encrypted when --encryptionKey= (32 hexadecimal characters) is
    /// set, until it is stopped.
    /// </summary>
    /// <remarks>
    /// A setting missing from the command line is read from the program's configuration file
    /// (appSettings "Agent.Port", "Agent.ListenAddress", "Agent.EncryptionKey", and the keys the agent
    /// installer writes for the folders, <see cref="SettingKeys"/>); relative paths there are relative
    /// to the program's folder.
    /// </remarks>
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

        string setting(string name)
        {
            if (options.TryGetValue(name, out var value))
                return value;
            value = System.Configuration.ConfigurationManager.AppSettings[SettingKeys.TryGetValue(name, out var key) ? key : "Agent." + char.ToUpperInvariant(name[0]) + name.Substring(1)];
            return string.IsNullOrEmpty(value) ? null : value;
        }
        string path(string name)
        {
            var value = setting(name);
            return value == null || options.ContainsKey(name) ? value : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value);
        }

        TempPath = path("tempPath") ?? Path.GetTempPath();
        ExtensionsPath = path("extensionsPath");
        ExtensionCachePath = path("extensionCachePath");
        ExtensionsTempPath = ExtensionCachePath ?? Path.Combine(TempPath, "ExtTemp");

        options.TryGetValue("messenger", out var messengerName);
        using IAgentMessenger messenger = messengerName?.ToUpperInvariant() switch
        {
            null => null,
            "CONSOLE" => new ConsoleMessenger(),
            var other => new SharedMemoryMessenger(other)
        };

        HostedAgentListener listener = null;
        if (messenger == null)
        {
            var key = setting("encryptionKey");
            listener = new HostedAgentListener(
                IPAddress.Parse(setting("listenAddress") ?? "127.0.0.1"),
                int.Parse(setting("port") ?? "46336"),
                key == null ? null : AgentEndpoint.ParseEncryptionKey(key)
            );
        }

        try
        {
            initialize?.Invoke();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Agent initialization failed: " + ex);
            return 1;
        }

        if (listener != null)
        {
            using (listener)
                listener.WaitForConnectionsAsync().GetAwaiter().GetResult();
            return 0;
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

            var run = AgentCommandRunner.Receive(message.ReadInt32(), message);
            running.Add(Task.Run(() => run((typeCode, body) => messenger.SendMessageAsync(BitConverter.GetBytes(typeCode), body))));
            running.RemoveAll(t => t.IsCompleted);
        }

        await Task.WhenAll(running).ConfigureAwait(false);
        return 0;
    }
}
