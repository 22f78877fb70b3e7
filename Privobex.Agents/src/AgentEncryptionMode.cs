namespace Privobex.Agents;

/// <summary>The one byte an agent answers the handshake with.</summary>
public enum AgentEncryptionMode : byte
{
    Unencrypted = 0,
    AesCbc256 = 1,
    TLS12 = 2
}
