using System.Runtime.InteropServices;

namespace Privobex.Agents.Commands;

[AgentCommand(AgentCommandType.GetMetaAgentEnvironmentInfo)]
internal sealed class GetMetaAgentEnvironmentInfoCommand : AgentCommand<MetaAgentEnvironmentInfo>
{
    public override Task<MetaAgentEnvironmentInfo> GetResponseAsync()
    {
        var platform = Environment.OSVersion.Platform == PlatformID.Win32NT ? PrivobexAgentPlatform.Windows : PrivobexAgentPlatform.Linux;
        var framework = RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", StringComparison.Ordinal) || Type.GetType("Mono.Runtime") != null
            ? PrivobexAgentFramework.NetFramework
            : PrivobexAgentFramework.NetCore;
        return Task.FromResult(new MetaAgentEnvironmentInfo(platform, framework));
    }
    public override void SerializeResponse(Stream stream, MetaAgentEnvironmentInfo result)
    {
        stream.WriteByte((byte)result.Platform);
        stream.WriteByte((byte)result.Framework);
    }
    public override MetaAgentEnvironmentInfo DeserializeResponse(Stream stream)
    {
        var platform = stream.ReadByte();
        var framework = stream.ReadByte();
        if (framework < 0)
            throw new EndOfStreamException();
        return new MetaAgentEnvironmentInfo((PrivobexAgentPlatform)platform, (PrivobexAgentFramework)framework);
    }

    protected override void Serialize(Stream stream)
    {
    }
    protected override void Deserialize(Stream stream)
    {
    }
}
