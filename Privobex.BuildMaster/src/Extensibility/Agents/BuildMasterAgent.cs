/*
 * Base class for agents that are restored from a server's persisted XML configuration and carry
 * that server's database record lazily. The Create overloads find the server by name, ID or row,
 * deserialize its Agent_Configuration, and then replace the lazy server-info holder. The by-ID
 * overload reuses the result it already fetched, while the row overload waits to query until
 * ServerInfo is first read. Isolation and impersonation are off unless a subclass overrides them.
 */
using System.Security;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility.Agents;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents;
using Servers = Privobex.BuildMaster.Data.Tables.Servers; // the product namespace Servers hides the type

public abstract class BuildMasterAgent : Agent
{
    /// <summary>
    /// ServerInfo returns null until a Create overload replaces this holder.
    /// </summary>
    private Lazy<Servers_GetServer> getServerInfo = new(() => null!);

    protected BuildMasterAgent()
    {
    }

    public Servers_GetServer ServerInfo => this.getServerInfo.Value;

    public virtual bool SupportsIsolation => false;

    public virtual bool SupportsImpersonation => false;

    public static BuildMasterAgent Create(string server)
    {
        if (string.IsNullOrEmpty(server))
            throw new ArgumentNullException(nameof(server));

        // The name match ignores case, and if no server matches, srv is null and Create(Servers)
        // throws ArgumentNullException.
        var srv = DB.Servers_GetServers(null)
            .Where(s => string.Equals(s.Server_Name, server, StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault();

        return Create(srv);
    }
    public static BuildMasterAgent Create(int serverId)
    {
        var serverInfo = DB.Servers_GetServer(serverId);
        var server = serverInfo.Servers.FirstOrDefault();

        if (server == null)
            throw new InvalidOperationException($"Server (ID={serverId}) does not exist.");

        var agent = Persistence.DeserializeFromPersistedObjectXml<BuildMasterAgent>(server.Agent_Configuration, true);
        // Reuses the lookup above instead of querying the database again.
        agent.getServerInfo = new Lazy<Servers_GetServer>(() => serverInfo);

        return agent;
    }
    public static BuildMasterAgent Create(Servers server)
    {
        ArgumentNullException.ThrowIfNull(server);

        var agent = Persistence.DeserializeFromPersistedObjectXml<BuildMasterAgent>(server.Agent_Configuration, true);
        agent.getServerInfo = new Lazy<Servers_GetServer>(() => DB.Servers_GetServer(server.Server_Id));

        return agent;
    }
    /// <summary>
    /// The agent of the BuildMaster server itself (the built-in extensions' local agent), for work
    /// that runs on no configured server.
    /// </summary>
    public static BuildMasterAgent CreateLocalAgent()
        => (BuildMasterAgent)Activator.CreateInstance(Type.GetType("Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent,BuildMasterExtensions", true))!;


    /// <summary>
    /// The base version throws for every argument, so only overriding subclasses can supply nested
    /// agents.
    /// </summary>
    public virtual BuildMasterAgent GetNestedAgent(bool isolated, string userName, SecureString password)
    {
        throw new NotSupportedException("Impersonation is not supported on this agent.");
    }

    public virtual RichDescription GetDescription(Servers s) => this.GetDescription();
}
