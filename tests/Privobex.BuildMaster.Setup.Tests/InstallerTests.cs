using System.Reflection;
using Privobex.BuildMaster.Setup;
using Privobex.Installer;
using Privobex.UPack;
using Xunit;

// One class: the tests change the current directory (the installers' payload) and the installer version.
public class InstallerTests : IDisposable
{
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly string oldDirectory = Environment.CurrentDirectory;
    private readonly UniversalPackageVersion oldVersion = InstallerApplication.InstallerVersion;

    public void Dispose()
    {
        Environment.CurrentDirectory = this.oldDirectory;
        InstallerApplication.InstallerVersion = this.oldVersion;
        Directory.Delete(this.dir, true);
    }

    [Fact]
    public void AgentInstallCopiesTheTcpAgentAndWritesItsSettings()
    {
        this.Payload(@"Agents/TCP/agent.dll");
        var target = Path.Combine(this.dir, "target");

        // The service install that follows the settings (bmtcpagent.exe) cannot run here: the install fails there.
        int exitCode = App.Main(new[] { "/TargetPath=" + target, "/ServiceName=BuildMasterAgent", "/SecurityToken=tok" });

        Assert.Equal(1, exitCode);
        Assert.True(File.Exists(Path.Combine(target, "Agent", "agent.dll")));
        Assert.True(Directory.Exists(Path.Combine(target, "_AGTTMP")) && Directory.Exists(Path.Combine(target, "AgentExtensions")));
        var settings = File.ReadAllText(Path.Combine(target, "Agent", "app_appSettings.config"));
        Assert.Contains($"<add key=\"Core.BaseWorkingDirectory\" value=\"{Path.Combine(target, "_AGTTMP")}\" />", settings);
        Assert.Contains("<add key=\"Agent.SecurityToken\" value=\"tok\" />", settings);
        Assert.Contains("<!--For client IP restriction", settings);
        Assert.Contains("<add key=\"Agent.Port\" value=\"6468\" />", settings);
        Assert.Contains("<add key=\"Agent.ServiceName\" value=\"BuildMasterAgent\" />", settings);
    }

    [Fact]
    public void AgentServiceInstallGetsThePasswordWholeAndTheServiceStartsByItsName()
    {
        this.Payload(@"Agents/TCP/agent.dll");
        // A stand-in for the agent's service install (bmtcpagent.exe) that adds the arguments it got to a file, one a line.
        var argsFile = Path.Combine(this.dir, "args.txt");
        var stand = Path.Combine(this.dir, "Agents", "TCP", "bmtcpagent.exe");
        File.WriteAllText(stand, $"#!/bin/sh\nprintf '%s\\n' \"$@\" >> '{argsFile}'\n");
        System.Diagnostics.Process.Start("chmod", $"+x \"{stand}\"").WaitForExit();
        var target = Path.Combine(this.dir, "target");

        // The Windows service cannot be started here: the install fails there.
        var log = Logged(() => Assert.Equal(1, App.Main(new[] { "/TargetPath=" + target, "/ServiceName=BuildMasterAgent", "/Password=pa\"ss\\" })));

        Assert.Equal(new[] { "Install", "/User=LocalSystem", "/Password=pa\"ss\\" }, File.ReadAllLines(argsFile).Take(3));
        Assert.Contains("Starting service BuildMasterAgent...", log);
    }

    [Fact]
    public async Task IisAgentInstallRegistersTheServerWithDefaultCredentialsAfterTheLogInRedirect()
    {
        this.Payload(@"Agents/IIS/web.config");
        var target = Path.Combine(this.dir, "target");
        // Mono keeps the machine registry in files: the uninstall information goes to this test's folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(this.dir, "registry"));
        var requests = new List<string>();
        var port = FreePort();
        using var listener = new System.Net.HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        var server = Task.Run(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                var auth = context.Request.Headers["Authorization"];
                requests.Add(context.Request.Url.PathAndQuery + " " + auth);
                if (context.Request.Url.AbsolutePath == "/_h/register-server" && auth == null)
                    context.Response.Redirect($"http://127.0.0.1:{port}/log-in");
                var body = System.Text.Encoding.UTF8.GetBytes(auth == null ? "log in" : "registered");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                if (auth != null)
                    return;
            }
        });

        // IIS cannot be configured here (a warning only); the registration and the uninstall information follow.
        int exitCode = App.Main(new[] { "/AgentType=IIS", "/TargetPath=" + target, $"/BuildMasterUrl=127.0.0.1:{port}/ignored" });

        Assert.Equal(0, exitCode);
        Assert.Same(server, await Task.WhenAny(server, Task.Delay(10000)));
        var register = $"/_h/register-server?agentType=iis&port=6846&serverName={Uri.EscapeDataString(Environment.MachineName)}";
        Assert.Equal(new[] { register + " ", "/log-in ", register + " Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("Admin:Admin")) }, requests);
        var settings = File.ReadAllText(Path.Combine(target, "Agent", "Web_appSettings.config"));
        Assert.DoesNotContain("Agent.Port", settings);
    }

    [Fact]
    public void AgentOptionsNormaliseTheServerUrlAndPickThePortByHosting()
    {
        var options = new AgentInstallerOptions { BuildMasterUrl = "HTTPS://bm.local:8443/some/page" };
        Assert.Equal("https://bm.local:8443", options.BuildMasterUrl);
        options.BuildMasterUrl = "bm.local/";
        Assert.Equal("http://bm.local", options.BuildMasterUrl);
        options.BuildMasterUrl = "";
        Assert.Null(options.BuildMasterUrl);
        Assert.Throws<ArgumentException>(() => options.BuildMasterUrl = ":8080");

        options.AgentType = AgentType.IIS;
        Assert.Equal(6846, options.Port);
    }

    [Fact]
    public void DatabaseBackupNeverOverwritesAnEarlierBackup()
    {
        InstallerApplication.InstallerVersion = new UniversalPackageVersion(6, 2, 1);
        File.WriteAllText(Path.Combine(this.dir, "BuildMaster-Pre6.2.1.bak"), "");
        File.WriteAllText(Path.Combine(this.dir, "BuildMaster-Pre6.2.1 (2).bak"), "");
        var task = new InstallBuildMasterTask { Options = new BuildMasterInstallerOptions { DatabaseBackupPath = this.dir, ConnectionString = "Data Source=127.0.0.1,1;Connect Timeout=1" } };

        // The name is chosen and logged before the backup's connection to SQL Server, which is not here.
        var log = Logged(() => Assert.ThrowsAny<Exception>(() => Call(task, "BackupDatabase")));

        Assert.Contains("Backup file: " + Path.Combine(this.dir, "BuildMaster-Pre6.2.1 (3).bak"), log);
    }

    [Theory]
    [InlineData(4, false)]
    [InlineData(5, true)]
    public void UpgradeFrom4AddsNewExtensionsOnlyFromInstaller5On(int installerMajor, bool added)
    {
        InstallerApplication.InstallerVersion = new UniversalPackageVersion(installerMajor, 0, 0);
        this.Payload("WebApp/web.config", "Service/service.exe", "Extensions/Old.bmx", "Extensions/New.bmx");
        var extensions = Directory.CreateDirectory(Path.Combine(this.dir, "installed", "Extensions")).FullName;
        File.WriteAllText(Path.Combine(extensions, "Old.bmx"), "old");
        var options = new BuildMasterInstallerOptions
        {
            UpgradeFromVersion = new UniversalPackageVersion(4, 5, 0),
            WebAppPath = Path.Combine(this.dir, "installed", "WebApp"),
            ServicePath = Path.Combine(this.dir, "installed", "Service"),
            ExtensionsPath = extensions
        };

        Call(new InstallBuildMasterTask { Options = options }, "InstallFiles", options.UpgradeFromVersion);

        Assert.Equal("payload", File.ReadAllText(Path.Combine(extensions, "Old.bmx")));
        Assert.Equal(added, File.Exists(Path.Combine(extensions, "New.bmx")));
        Assert.True(File.Exists(Path.Combine(options.ServicePath, "service.exe")));
    }

    /// <summary>Writes the installer's payload files (in the current directory, where the installers read it).</summary>
    private void Payload(params string[] files)
    {
        Environment.CurrentDirectory = this.dir;
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(this.dir, file)));
            File.WriteAllText(Path.Combine(this.dir, file), "payload");
        }
    }

    private static int FreePort()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static void Call(object target, string method, params object[] args)
    {
        try
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException;
        }
    }

    private static string Logged(Action action)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(old); }
        return log.ToString();
    }
}
