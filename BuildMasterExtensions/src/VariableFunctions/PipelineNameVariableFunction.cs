/*
 * Yields the name of the pipeline for the current execution, available to scripts as either
 * PipelineName or WorkflowName.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions
{
    [ScriptAlias("PipelineName")]
    [ScriptAlias("WorkflowName")]
    [Description("name of the pipeline in context")]
    [Tag("pipelines")]
    public sealed class PipelineNameVariableFunction : ScalarVariableFunction
    {
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var exec = DB.Builds_GetPipelineStageTargetExecution(context.ExecutionId);
            // An empty string is returned when no stage target execution exists for the execution
            // id, or when its pipeline name is null.
            return exec?.Pipeline_Name
                ?? string.Empty;
        }
    }
}
