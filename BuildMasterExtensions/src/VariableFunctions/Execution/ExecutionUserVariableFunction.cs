/*
 * Finds the user who created the deployment execution behind the current execution. The execution
 * id leads to a pipeline stage target execution, whose deployment execution id is then looked up.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Execution;

[ScriptAlias("ExecutionUser")]
[Description("user name that initiated the current execution")]
[Privobex.Documentation.Tag("executions")]
public sealed class ExecutionUserVariableFunction : ScalarVariableFunction
{
    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        // No execution in context gives an empty string.
        if (context.ExecutionId is null)
            return string.Empty;

        var result = DB.Builds_GetPipelineStageTargetExecution(context.ExecutionId);
        // A missing target execution row, or one with no deployment execution id, also gives an
        // empty string.
        if (result?.PipelineStageDeploymentExecution_Id is not int deploymentExecutionId)
            return string.Empty;

        var execution = DB.Executions_GetExecution(deploymentExecutionId);
        // A deployment execution id that matches no execution returns null, not an empty string.
        if (execution == null)
            return null;
        return execution.CreatedBy_User_Name;
    }
}
