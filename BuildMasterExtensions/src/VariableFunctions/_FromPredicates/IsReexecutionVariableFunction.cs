/*
 * Reports whether the current execution's pipeline stage has run more than once for the build in
 * context. It does this by counting the stage target executions for that build and stage.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions._FromPredicates;

[ScriptAlias("IsReexecution")]
[Description("true if the current execution is a redeployment")]
[Privobex.Documentation.Tag("executions")]
public sealed class IsReexecutionVariableFunction : ScalarVariableFunction
{
    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        var bmContext = context as IBuildMasterContext;
        if (bmContext == null)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

        // The stage name comes from the target execution row of the current execution id.
        var execution = DB.Builds_GetPipelineStageTargetExecution(context.ExecutionId);
        // Take(2) stops after two rows, which is enough to tell whether the count exceeds one.
        return DB.Builds_GetStageTargetExecutions(null, null, null, bmContext.BuildId, execution.PipelineStage_Name).Take(2).Count() > 1;
    }
}
