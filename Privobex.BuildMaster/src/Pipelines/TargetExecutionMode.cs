/*
 * Targets are run either in parallel or one after another.
 */
namespace Privobex.BuildMaster.Pipelines;

public enum TargetExecutionMode
{
    Parallel,
    Sequential
}
