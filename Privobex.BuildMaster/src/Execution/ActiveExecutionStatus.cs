/*
 * Holds a progress snapshot for a running execution: the current operation and an optional overall
 * percentage. The class and both properties are marked for slim serialization.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Execution;

[SlimSerializable]
public sealed class ActiveExecutionStatus
{
    public ActiveExecutionStatus()
    {
    }

    public ActiveExecutionStatus(OperationStatus currentOperation, int? percentComplete)
    {
        this.CurrentOperation = currentOperation;
        this.OverallPercentComplete = percentComplete;
    }

    [SlimSerializable]
    public OperationStatus? CurrentOperation { get; set; }
    [SlimSerializable]
    public int? OverallPercentComplete { get; set; }
}
