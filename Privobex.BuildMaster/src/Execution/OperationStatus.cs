using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Execution;

/// <summary>
/// What a running execution is doing now, as the service reports it to the web pages: the
/// operation's name and descriptions, the operations running under it, its progress and where it
/// runs.
/// </summary>
[SlimSerializable]
public sealed class OperationStatus
{
    public OperationStatus()
    {
    }

    public OperationStatus(string name, string shortDescription, string longDescription, IEnumerable<OperationStatus> childOperations, StatementProgress progress, string serverName)
    {
        this.Name = name;
        this.ShortDescription = shortDescription;
        this.LongDescription = longDescription;
        this.ChildOperations = childOperations?.ToArray() ?? [];
        this.Progress = progress;
        this.ServerName = serverName;
    }

    [SlimSerializable]
    public string Name { get; set; }
    [SlimSerializable]
    public string ShortDescription { get; set; }
    [SlimSerializable]
    public string LongDescription { get; set; }
    [SlimSerializable]
    public OperationStatus[] ChildOperations { get; set; } = [];
    [SlimSerializable]
    public StatementProgress Progress { get; set; }
    [SlimSerializable]
    public string ServerName { get; set; }
}
