/*
 * Returns the base directory of the current execution on its agent, ending in a directory
 * separator. It asks the agent's file-operations service for the directory.
 */
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.VariableFunctions;
using Privobex.IO;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Execution;

[Undisclosed]
[ScriptAlias("ApplicationDirectory")]
public sealed class ApplicationDirectoryVariableFunction : ScalarVariableFunction
{
    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        // Both views come from the same context object. The operation view supplies the agent, and
        // the BuildMaster view is passed to the directory lookup, so the context must implement
        // both.
        var operationContext = context as IOperationExecutionContext;
        var stdContext = context as IBuildMasterContext;

        var fileOps = operationContext.Agent.GetService<IFileOperationsExecuter>();

        // Because of the trailing separator, callers can append a relative name directly.
        return fileOps.GetExecutionBaseDirectory(stdContext).EnsureTrailingDirectorySeparator();
    }
}
