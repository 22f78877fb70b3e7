using Privobex.BuildMaster.Windows.ServiceApplication;

internal static class Program
{
    private static int Main(string[] args) => IntegratedWebServer.Run(args);
}
