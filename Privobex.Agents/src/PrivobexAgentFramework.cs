namespace Privobex.Agents;

public enum PrivobexAgentFramework
{
    Unknown = 0,
    NetFramework = 1,
    NetCore = 2
}
