namespace Privobex.Agents;

/// <summary>Where an agent is reached: host and port, an optional AES key, and for pull agents the unique key.</summary>
[Serializable]
public sealed class AgentEndpoint
{
    public AgentEndpoint(string hostName, int port, byte[] encryptionKey = null, byte[] uniqueKey = null)
    {
        if (string.IsNullOrEmpty(hostName))
            throw new ArgumentNullException(nameof(hostName));
        if (port < 1 || port > 65535)
            throw new ArgumentOutOfRangeException(nameof(port));

        this.HostName = hostName;
        this.Port = port;
        this.EncryptionKey = encryptionKey;
        this.UniqueKey = uniqueKey;
    }

    public string HostName { get; }
    public int Port { get; }
    public byte[] EncryptionKey { get; }
    public byte[] UniqueKey { get; }

    /// <summary>Parses a key of exactly 32 hexadecimal characters (16 bytes).</summary>
    public static byte[] ParseEncryptionKey(string key)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        key = key.Trim();
        if (key.Length != 32)
            throw new FormatException("The key must be exactly 32 hexadecimal characters.");

        var bytes = new byte[16];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(key.Substring(i * 2, 2), 16);
        return bytes;
    }
    /// <summary>Formats a key as uppercase hexadecimal, two digits per byte.</summary>
    public static string FormatEncryptionKey(byte[] key)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        return string.Concat(key.Select(b => b.ToString("X2")));
    }

    public override string ToString() => this.HostName + ":" + this.Port;
}
