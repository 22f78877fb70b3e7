using Mono.Unix;
using Mono.Unix.Native;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Diagnostics;
using Privobex.Installer.Subtasks;
using Privobex.IO;

namespace Privobex.BuildMaster.Service;

/// <summary>
/// bmservice run: runs the service against the database the shared configuration names
/// (BUILDMASTER_POSTGRES_CONNECTION_STRING, as the web application reads it) until Ctrl+C or SIGTERM;
/// web: runs the integrated web server its IntegratedWebServer settings name.
/// Install, InstallWeb, AllowServiceControl and Uninstall (what the server installer runs) install the Windows
/// services of these two, or grant control of the service, through the installer framework's service steps.
/// </summary>
public static class Program
{
    // The names the server installer stops, deletes and starts the services by.
    private const string ServiceName = "INEDOBMSVC";
    private const string WebServiceName = "INEDOBMWEBSRV";

    public static int Main(string[] args)
    {
        var command = args.Length == 0 ? null : args[0].ToLowerInvariant();
        if (command is "install" or "installweb" or "allowservicecontrol" or "uninstall")
            return InstallCommand(command, args);
        if (command == "web")
            return IntegratedWebServer.Run(args.Skip(1).ToArray());
        if (command != "run")
        {
            Console.Error.WriteLine("Usage: bmservice run | web | Install /User= /Password= | InstallWeb /User= /Password= | AllowServiceControl /User= | Uninstall");
            return 2;
        }

        SharedConfig.Initialize();
        if (string.IsNullOrEmpty(SharedConfig.PostgresConnectionString) && string.IsNullOrEmpty(SharedConfig.ConnectionString))
        {
            Console.Error.WriteLine("No database is configured: set BUILDMASTER_POSTGRES_CONNECTION_STRING (see Privobex.BuildMaster/sql/create-database.sh).");
            return 1;
        }

        Logger.AddMessenger(new ConsoleMessenger());
        BuildMasterSdkConfig.Initialize(); // the HTTP clients package feeds are reached with, as the web application's module makes them
        ServiceHost host;
        try
        {
            // As the web application does, from the configuration (the built-in extensions also load from beside this program).
            ExtensionsManager.SetEnvironmentConfiguration(
                BuildMasterConfig.Extensions.ExtensionsPath,
                PathEx.Combine(BuildMasterConfig.System.ServiceTempPath, "ExtTemp"),
                BuildMasterConfig.Extensions.BuiltInExtensionsPath
            );

            host = new ServiceHost();
            host.StartAsync().GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex.GetBaseException() is System.Data.Common.DbException or System.Net.Sockets.SocketException)
        {
            Console.Error.WriteLine("The database could not be reached: " + ex.GetBaseException().Message);
            return 1;
        }

        Console.WriteLine("Service running; press Ctrl+C to stop.");
        WaitForStop();
        Console.WriteLine("Stopping...");
        host.StopAsync().GetAwaiter().GetResult();
        return RestartMan.RequestedExitCode;
    }

    private static int InstallCommand(string command, string[] args)
    {
        string arg(string name) => args.Skip(1).Where(a => a.StartsWith("/" + name + "=", StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(name.Length + 2)).LastOrDefault();
        var self = typeof(Program).Assembly.Location;
        try
        {
            switch (command)
            {
                case "install":
                    new InstallServiceSubtask { ServiceName = ServiceName, DisplayName = "BuildMaster Service", FileName = self, Arguments = "run", UserName = arg("User"), Password = arg("Password") }.Run();
                    break;
                case "installweb":
                    new InstallServiceSubtask { ServiceName = WebServiceName, DisplayName = "BuildMaster Integrated Web Server", FileName = self, Arguments = "web", UserName = arg("User"), Password = arg("Password") }.Run();
                    // The web server's prefixes are reserved for the account it runs as (IntegratedWebServer.ReservationUser).
                    IntegratedWebServerConfig.Enabled = true;
                    IntegratedWebServerConfig.ReservationUser = arg("User");
                    foreach (var prefix in IntegratedWebServerConfig.Prefixes ?? [])
                        new RunProcessSubtask { FileName = "netsh", Arguments = $"http add urlacl url={prefix} user=\"{arg("User")}\"" }.Run();
                    break;
                case "allowservicecontrol":
                    new GrantServiceControlSubtask { ServiceName = ServiceName, UserName = arg("User") }.Run();
                    break;
                default:
                    new DeleteServiceSubtask { ServiceName = WebServiceName }.Run();
                    new DeleteServiceSubtask { ServiceName = ServiceName }.Run();
                    break;
            }
            return 0;
        }
        catch (Exception ex)
        {
            // A program that can't be started is told by its system error alone (the exception's text carries the password).
            Console.Error.WriteLine($"{args[0]} failed: {(ex is System.ComponentModel.Win32Exception w ? new System.ComponentModel.Win32Exception(w.NativeErrorCode).Message : ex.Message)}");
            return 1;
        }
    }

    private sealed class ConsoleMessenger : IMessenger
    {
        public void Message(IMessage message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss} {message.Level}: {message.Message}");
    }

    /// <summary>Returns on SIGINT (Ctrl+C) or SIGTERM, or when a restart is requested.</summary>
    private static void WaitForStop()
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            UnixSignal[] signals = [new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM)];
            while (!signals.Any(s => s.IsSet) && !RestartMan.RestartToken.IsCancellationRequested)
                UnixSignal.WaitAny(signals, 500);
            return;
        }

        using var stopped = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) =>
        {
            e.Cancel = true;
            stopped.Set();
        };
        WaitHandle.WaitAny([stopped.WaitHandle, RestartMan.RestartToken.WaitHandle]);
    }
}
