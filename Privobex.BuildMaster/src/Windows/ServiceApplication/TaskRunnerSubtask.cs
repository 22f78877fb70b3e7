using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>Work a runner has in progress, such as one running execution.</summary>
[SlimSerializable]
public sealed class TaskRunnerSubtask
{
    [SlimSerializable]
    public int Id { get; set; }
    [SlimSerializable]
    public DateTimeOffset StartTime { get; set; }
    [SlimSerializable]
    public string Description { get; set; }
}
