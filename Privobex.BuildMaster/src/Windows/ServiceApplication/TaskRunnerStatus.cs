using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>What the service monitor shows of a runner (the reply to GetExecuterStatusMessage).</summary>
[SlimSerializable]
public sealed class TaskRunnerStatus
{
    [SlimSerializable]
    public string TaskRunnerName { get; set; }
    [SlimSerializable]
    public DateTimeOffset? LastRunTime { get; set; }
    [SlimSerializable]
    public DateTimeOffset? NextRunTime { get; set; }
    [SlimSerializable]
    public TaskRunnerSubtask[] Subtasks { get; set; } = [];
}
