using Privobex.Extensibility.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// An agent type of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class AgentBase : IExtensible, IDisposable
{
    /// <summary>
    /// Returns the agent as the service it offers (file operations, remote methods, ...); throws
    /// when the agent does not offer it.
    /// </summary>
    public virtual T GetService<T>() where T : class
    {
        return this as T ?? throw new NotSupportedException($"The agent does not support {typeof(T).Name}.");
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Hands a current agent to code of the older model (such as ProviderBase.SetAgent): services
    /// are taken from <paramref name="agent"/>, and disposing the result disposes it.
    /// </summary>
    public static AgentBase FromAgent(Agent agent) => new CurrentAgent(agent ?? throw new ArgumentNullException(nameof(agent)));

    private sealed class CurrentAgent : AgentBase
    {
        private readonly Agent agent;

        public CurrentAgent(Agent agent) => this.agent = agent;

        public override T GetService<T>() => this.agent.GetService<T>();

        public override void Dispose() => this.agent.Dispose();
    }
}
