using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Privobex.Agents.Tests;

/// <summary>
/// Debian's sshd on 127.0.0.1 and a free port, with its own config, host key and authorized key in
/// a temp folder; the client key it accepts is <see cref="ClientKey"/> (PEM, ECDSA), for the user
/// running the tests.
/// </summary>
public sealed class LocalSshd : IDisposable
{
    private readonly Process sshd;

    public LocalSshd()
    {
        this.Folder = Path.Combine(Path.GetTempPath(), "agents-sshd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(this.Folder);
        Directory.CreateDirectory("/run/sshd");

        var hostKey = Path.Combine(this.Folder, "host_key");
        var clientKey = Path.Combine(this.Folder, "client_key");
        Run("/usr/bin/ssh-keygen", $"-q -t ecdsa -b 256 -N \"\" -f \"{hostKey}\"");
        Run("/usr/bin/ssh-keygen", $"-q -t ecdsa -b 256 -m PEM -N \"\" -f \"{clientKey}\"");
        File.Copy(clientKey + ".pub", Path.Combine(this.Folder, "authorized_keys"));
        this.ClientKey = File.ReadAllBytes(clientKey);
        var otherKey = Path.Combine(this.Folder, "other_key");
        Run("/usr/bin/ssh-keygen", $"-q -t ecdsa -b 256 -m PEM -N \"\" -f \"{otherKey}\"");
        this.UnauthorizedKey = File.ReadAllBytes(otherKey);

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var config = Path.Combine(this.Folder, "sshd_config");
        File.WriteAllLines(config,
        [
            "ListenAddress 127.0.0.1",
            "Port " + this.Port,
            "HostKey " + hostKey,
            "PidFile " + Path.Combine(this.Folder, "sshd.pid"),
            "AuthorizedKeysFile " + Path.Combine(this.Folder, "authorized_keys"),
            "StrictModes no",
            "UsePAM no",
            "PasswordAuthentication yes",
            "PermitRootLogin yes",
            "Subsystem sftp internal-sftp"
        ]);

        this.sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", $"-D -e -f \"{config}\"")
        {
            UseShellExecute = false,
            RedirectStandardError = true
        });
        this.sshd.ErrorDataReceived += (s, e) => { };
        this.sshd.BeginErrorReadLine();

        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, this.Port);
                break;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !this.sshd.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public string Folder { get; }
    public int Port { get; }
    public byte[] ClientKey { get; }
    /// <summary>A key the server does not accept.</summary>
    public byte[] UnauthorizedKey { get; }
    public string UserName => Environment.UserName;

    public void Dispose()
    {
        try
        {
            if (!this.sshd.HasExited)
                this.sshd.Kill();
            this.sshd.WaitForExit(5000);
        }
        catch
        {
        }
        this.sshd.Dispose();
        Directory.Delete(this.Folder, true);
    }

    private static void Run(string fileName, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{fileName} {arguments} exited with code {process.ExitCode}.");
    }
}
