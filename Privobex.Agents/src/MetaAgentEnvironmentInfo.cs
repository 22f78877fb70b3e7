namespace Privobex.Agents;

/// <summary>Platform and runtime reported by a meta agent.</summary>
[Serializable]
public sealed class MetaAgentEnvironmentInfo
{
    public MetaAgentEnvironmentInfo(PrivobexAgentPlatform platform, PrivobexAgentFramework framework)
    {
        this.Platform = platform;
        this.Framework = framework;
    }

    public PrivobexAgentPlatform Platform { get; }
    public PrivobexAgentFramework Framework { get; }
}
