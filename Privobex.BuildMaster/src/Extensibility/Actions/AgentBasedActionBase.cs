using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action that works in directories of a server's agent; its source and target directories
/// may be overridden in the plan (null keeps the defaults).
/// </summary>
public abstract class AgentBasedActionBase : ActionBase
{
    [Persistent]
    public string OverriddenSourceDirectory { get; set; }

    [Persistent]
    public string OverriddenTargetDirectory { get; set; }
}
