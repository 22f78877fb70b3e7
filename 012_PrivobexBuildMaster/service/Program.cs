using Mono.Unix;
using Mono.Unix.Native;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Diagnostics;
using Privobex.IO;

namespace Privobex.BuildMaster.Service;

/// <summary>
/// bmservice run: runs the service against the database the shared configuration names
/// (BUILDMASTER_POSTGRES_CONNECTION_STRING, as the web application reads it) until Ctrl+C or SIGTERM.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !string.Equals(args[0], "run", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("Usage: bmservice run");
            return 2;
        }

        SharedConfig.Initialize();
        if (string.IsNullOrEmpty(SharedConfig.PostgresConnectionString) && string.IsNullOrEmpty(SharedConfig.ConnectionString))
        {
            Console.Error.WriteLine("No database is configured: set BUILDMASTER_POSTGRES_CONNECTION_STRING (see 012_PrivobexBuildMaster/sql/create-database.sh).");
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
