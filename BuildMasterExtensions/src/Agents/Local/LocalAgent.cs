/*
 * Supplies the agent used for work on the BuildMaster server itself. LocalAgent hands out a
 * LocalAgentConnection with no network step. The file operations executer paired with it takes its
 * base working directory from the service temp path setting.
 */
using System.ComponentModel;
using Privobex.Agents;
using Privobex.BuildMaster.Diagnostics;
using Privobex.Documentation;
using Privobex.IO;

namespace Privobex.BuildMaster.Extensibility.Agents.Local;

internal sealed class BuildMasterLocalFileOperationsExecuter : LocalFileOperationsExecuter
{
    public override string GetBaseWorkingDirectory()
    {
        var tempPath = BuildMasterConfig.System.ServiceTempPath;

        // Empty or relative values, such as "Temp", throw instead of being returned, so callers
        // only ever get a rooted path.
        if (string.IsNullOrEmpty(tempPath) || !PathEx.IsPathRooted(tempPath))
        {
            throw new InvalidOperationException("The base working directory configuration value is not set to an absolute path.");
        }

        return tempPath;
    }
}
/// <summary>
/// An agent that runs on the local BuildMaster server.
/// </summary>
[DisplayName("Local Agent")]
[Description("An agent that runs on the local BuildMaster server.")]
public sealed class LocalAgent : ConnectingAgent
{
    /// <summary>
    /// Gets a value indicating whether demo mode is enabled.
    /// </summary>
    public bool DemoMode => false;

    public override RichDescription GetDescription()
    {
        return new RichDescription("Local Server");
    }

    protected override ValueTask<AgentConnection> CreateConnectionAsync(bool connect, CancellationToken cancellationToken)
    {
        // The connect flag and token are ignored, and each call builds a new connection.
        return new ValueTask<AgentConnection>(new LocalAgentConnection());
    }
}
