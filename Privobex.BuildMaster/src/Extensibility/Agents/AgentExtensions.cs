/*
 * Builds the path of an execution's working directory on an agent, as a subdirectory of the
 * agent's base working directory named from the context's execution ID.
 */
using Privobex.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents;

public static class AgentExtensions
{
    public static string GetExecutionBaseDirectory(this IFileOperationsExecuter agent, IBuildMasterContext context)
    {
        ArgumentNullException.ThrowIfNull(agent);
        ArgumentNullException.ThrowIfNull(context);

        if (!context.ExecutionId.HasValue)
        {
            throw new ArgumentException("There is no execution in the specified context.");
        }

        // For execution ID 42 the subdirectory is "_E42".
        string executionWorkingDirectory = "_E" + context.ExecutionId;
        return agent.CombinePath(FileOperationsExecuter.GetBaseWorkingDirectory(agent), executionWorkingDirectory);
    }
}
