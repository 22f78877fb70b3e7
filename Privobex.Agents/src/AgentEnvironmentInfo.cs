namespace Privobex.Agents;

/// <summary>Describes the machine behind an agent.</summary>
[Serializable]
public sealed class AgentEnvironmentInfo
{
    public AgentEnvironmentInfo(string tempPath, PrivobexAgentPlatform platform, string osName)
    {
        this.TempPath = tempPath;
        this.Platform = platform;
        this.OSName = osName;
    }

    public string TempPath { get; }
    public PrivobexAgentPlatform Platform { get; }
    public string OSName { get; }
}
