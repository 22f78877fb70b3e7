namespace Privobex.BuildMaster.Data;

/// <summary>
/// Server ids with a fixed meaning: 1 is the primary server, where work with no server of its own
/// runs (the provider list shows no server name for it).
/// </summary>
public enum ServerId
{
    ExecutionServer = 1
}
