namespace Privobex.Agents.Tests;

/// <summary>The agent program (013), as its build leaves it.</summary>
internal static class AgentProgram
{
    public static string Folder => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Privobex.BuildMaster.Agent", "bin", "Debug"));
    public static string Exe => Path.Combine(Folder, "Privobex.BuildMaster.Agent.exe");
    /// <summary>What a server hosting the program over SSH starts.</summary>
    public const string StartScript = "Privobex.BuildMaster.Agent.sh";
}
