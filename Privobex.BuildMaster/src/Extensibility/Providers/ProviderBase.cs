using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Providers;

/// <summary>
/// A provider: a configured connection to an outside system (a database, source control, an issue
/// tracker, a user directory), stored as persisted-object XML and recreated from it by id.
/// </summary>
public abstract class ProviderBase : IExtensible, IDisposable
{
    private bool ownsAgent;

    /// <summary>
    /// Whether what the provider needs (client libraries, tools) is present on this machine.
    /// </summary>
    public virtual bool IsAvailable() => true;

    /// <summary>
    /// Throws when the provider cannot reach what it connects to with its settings.
    /// </summary>
    public abstract void ValidateConnection();

    /// <summary>
    /// The agent the provider works through, or null when it works on this machine.
    /// </summary>
    public AgentBase Agent { get; private set; }

    /// <summary>
    /// Whether the provider writes the command lines it runs to the log.
    /// </summary>
    [Persistent]
    public bool LogCommandLineArguments { get; set; }

    /// <summary>
    /// Sets the agent the provider works through; when <paramref name="ownsAgent"/> is true the
    /// provider disposes it with itself.
    /// </summary>
    public void SetAgent(AgentBase agent, bool ownsAgent)
    {
        this.Agent = agent;
        this.ownsAgent = ownsAgent;
    }

    public virtual void Dispose()
    {
        if (this.ownsAgent)
            this.Agent?.Dispose();
    }
}
