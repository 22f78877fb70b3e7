/*
 * Returns the pipeline stage name for the current execution, trying the build's stage target
 * execution first and then the stage deployment execution.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions
{
    [ScriptAlias("PipelineStageName")]
    [Description("name of the pipeline stage in context")]
    [Tag("pipelines")]
    public sealed class PipelineStageNameVariableFunction : ScalarVariableFunction
    {
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var exec = DB.Builds_GetPipelineStageTargetExecution(context.ExecutionId);
            // Each lookup may return null, so the result is empty only when both records are
            // missing or neither carries a stage name.
            return exec?.PipelineStage_Name
                ?? DB.Executions_GetPipelineStageDeploymentExecution(context.ExecutionId)?.PipelineStage_Name
                ?? string.Empty;
        }
    }
}
