using System.Diagnostics;
using Xunit;

namespace Privobex.Agents.Tests;

/// <summary>
/// The agent program's whole Main (HostedAgentProcess.Run, as 013 calls it), compiled with Mono's
/// mcs against this build's libraries, which it finds in the test's folder.
/// </summary>
internal static class AgentProgram
{
    public static string LibraryFolder => AppDomain.CurrentDomain.BaseDirectory;

    public static string Build(string folder)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Program.cs"), "public static class Program { public static int Main(string[] args) { return Privobex.Agents.Hosting.HostedAgentProcess.Run(args, null); } }");
        using (var mcs = Process.Start(new ProcessStartInfo("/usr/bin/mcs", $"-nologo -out:agent.exe -r:\"{Path.Combine(LibraryFolder, "Privobex.Agents.dll")}\" Program.cs") { WorkingDirectory = folder, UseShellExecute = false }))
        {
            mcs.WaitForExit();
            Assert.Equal(0, mcs.ExitCode);
        }
        return Path.Combine(folder, "agent.exe");
    }
}
