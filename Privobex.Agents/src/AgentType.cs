namespace Privobex.Agents;

/// <summary>The service on an agent host that a connection talks to; carried as one byte in every message.</summary>
public enum AgentType : byte
{
    NotSet = 0,
    MetaAgent = 1,
    Standard = 2
}
