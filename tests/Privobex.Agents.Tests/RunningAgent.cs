using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Privobex.Agents.Tests;

/// <summary>The agent program started as a TCP agent on 127.0.0.1 and a free port, with an AES key.</summary>
public sealed class RunningAgent : IDisposable
{
    public const string Key = "00112233445566778899AABBCCDDEEFF";
    private readonly Process process;

    public RunningAgent()
    {
        this.Folder = Path.Combine(Path.GetTempPath(), "agents-tcp-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(this.Folder);

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var startInfo = new ProcessStartInfo("mono", $"\"{AgentProgram.Exe}\" --port={this.Port} --encryptionKey={Key} --tempPath=\"{this.Folder}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        this.process = Process.Start(startInfo);

        // The agent reports when it listens.
        var line = this.process.StandardOutput.ReadLineAsync();
        Assert.True(line.Wait(TimeSpan.FromSeconds(30)), "The agent did not start.");
        Assert.StartsWith("Listening", line.Result);
    }

    public string Folder { get; }
    public int Port { get; }

    public void Dispose()
    {
        try
        {
            this.process.Kill();
            this.process.WaitForExit(5000);
        }
        catch
        {
        }
        this.process.Dispose();
        Directory.Delete(this.Folder, true);
    }
}
