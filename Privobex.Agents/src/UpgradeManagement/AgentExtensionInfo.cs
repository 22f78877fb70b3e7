namespace Privobex.Agents.UpgradeManagement;

/// <summary>An extension package as cached on an agent: equal name, size and write time mean it is up to date.</summary>
public sealed record AgentExtensionInfo(string Name, long Size, DateTime ModifiedTime);
