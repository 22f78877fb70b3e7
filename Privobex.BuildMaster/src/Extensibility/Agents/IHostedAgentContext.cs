using Privobex.BuildMaster.Files;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// What a hosted agent is told of the server it serves: the core's version and the extension
/// packages it has.
/// </summary>
public interface IHostedAgentContext
{
    Version CoreVersion { get; }
    IEnumerable<ExtendedFileEntryInfo> ExtensionFiles { get; }
}
