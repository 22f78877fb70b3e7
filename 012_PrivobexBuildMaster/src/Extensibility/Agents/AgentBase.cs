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
}
