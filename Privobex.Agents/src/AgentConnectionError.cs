namespace Privobex.Agents;

public enum AgentConnectionError
{
    Unknown,
    UnexpectedData,
    EndOfStream,
    IncompleteMessage,
    InvalidMessageType,
    InvalidMessageData,
    ConnectionClosed,
    NegotiationFailed,
    EncryptionKeyRequired
}
