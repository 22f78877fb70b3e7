using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action that works through a provider chosen in the plan: by its id (0 for none) or, for a
/// provider named by a variable, by its name.
/// </summary>
public abstract class ProviderBasedAction : AgentBasedActionBase
{
    [Persistent]
    public int ProviderId { get; set; }

    [Persistent]
    public string ProviderName { get; set; }
}
