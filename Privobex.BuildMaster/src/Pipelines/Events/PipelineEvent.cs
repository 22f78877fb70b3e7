/*
 * Pipeline events, with None as the default zero value.
 */
namespace Privobex.BuildMaster.Pipelines.Events;

public enum PipelineEvent
{
    None,
    BeforeExecution,
    AfterSuccessfulExecution,
    AfterFailedExecution,
    AfterBuildRejection,
    AfterPipelineCompletion
}
