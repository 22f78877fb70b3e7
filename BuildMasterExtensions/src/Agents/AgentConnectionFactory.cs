using System.Collections.Immutable;
using Privobex.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// Stores and instantiates agent connection factories.
/// </summary>
public static class AgentConnectionFactory
{
    /// <summary>
    /// Replaced as a whole on each registration, so readers always see a complete immutable
    /// snapshot without locking.
    /// </summary>
    private static ImmutableDictionary<Type, Delegate> connectionFactories = ImmutableDictionary<Type, Delegate>.Empty;

    /// <summary>
    /// Registers the agent connection factory for a given type of agent. When an agent connection
    /// is to be instantiated for the agent type, the specified factory is called.
    /// </summary>
    /// <typeparam name="TAgent">Agent type that the factory instantiates connections for.</typeparam>
    /// <param name="factory">Factory method that is callend when a new connection is needed for the specified agent type.</param>
    public static void Register<TAgent>(Func<TAgent, bool, CancellationToken, ValueTask<AgentConnection>> factory)
        where TAgent : BuildMasterAgent
    {
        ArgumentNullException.ThrowIfNull(factory, nameof(factory));
        // Add throws if TAgent is already registered, so each agent type can have only one
        // factory. Concurrent registrations can overwrite each other's snapshot.
        connectionFactories = connectionFactories.Add(typeof(TAgent), factory);
    }

    /// <summary>
    /// Instantiates a new connection for the specified agent.
    /// </summary>
    /// <typeparam name="TAgent">Type of agent.</typeparam>
    /// <param name="agent">Agent to create a connection for.</param>
    /// <param name="connect">True to connect immediately; false to connect on demand.</param>
    /// <param name="cancellationToken">CancellationToken.</param>
    /// <returns>New agent connection.</returns>
    /// <exception cref="NotImplementedException">No factory is registered for the specific agent type.</exception>
    public static ValueTask<AgentConnection> CreateConnectionAsync<TAgent>(TAgent agent, bool connect, CancellationToken cancellationToken) where TAgent : BuildMasterAgent
    {
        // The lookup uses the static type argument TAgent, not agent.GetType(), so passing a
        // derived agent typed as its base finds the base type's factory.
        if (connectionFactories.TryGetValue(typeof(TAgent), out var factory))
        {
            // The cast cannot fail because Register stores only factories of this exact delegate
            // type under typeof(TAgent).
            return ((Func<TAgent, bool, CancellationToken, ValueTask<AgentConnection>>)factory)(agent, connect, cancellationToken);
        }

        throw new NotImplementedException("There is no agent connection factory registered for " + typeof(TAgent).FullName + ".");
    }
}
