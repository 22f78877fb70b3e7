namespace Privobex.Agents;

public enum PrivobexAgentPlatform
{
    Invalid = 0,
    Windows = 1,
    Linux = 2,
    NonWindows = 3
}
