using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Windows.ServiceApplication;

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

        var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        ExtensionsManager.SetEnvironmentConfiguration(null, Path.Combine(Path.GetTempPath(), "buildmaster-extensions"), baseDirectory);

        var host = new ServiceHost(TimeSpan.FromSeconds(5));
        using var stopped = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) =>
        {
            e.Cancel = true;
            stopped.Set();
        };
        AppDomain.CurrentDomain.ProcessExit += (s, e) => stopped.Set();

        host.StartAsync().GetAwaiter().GetResult();
        Console.WriteLine("Service running; press Ctrl+C to stop.");
        WaitHandle.WaitAny([stopped.WaitHandle, RestartMan.RestartToken.WaitHandle]);
        Console.WriteLine("Stopping...");
        host.StopAsync().GetAwaiter().GetResult();
        return RestartMan.RequestedExitCode;
    }
}
