namespace Privobex.Agents.Commands;

/// <summary>
/// Message type codes of commands. Replies use codes 0 (final) and 1 (progress), so commands start
/// above them.
/// </summary>
public enum AgentCommandType
{
    CreateSession = 10,
    TerminateSession = 11,
    SetConnectionContext = 12,
    GetMetaAgentEnvironmentInfo = 20,
    UpdateAgent = 21,
    ExecuteJob = 30,
    CancelJob = 31,
    FileOpen = 40,
    FileRead = 41,
    FileSetLength = 42,
    FileClose = 43,
    FileWrite = 44
}
