using System.Security.Cryptography;

namespace Privobex.Agents.Connections;

/// <summary>
/// AES-256-CBC over the standard frame body. The cipher key is the SHA-256 of the configured key;
/// the IV of the n-th message in each direction is the AES encryption of the handshake IV with n
/// mixed into its first eight bytes, so both ends derive it without sending it.
/// </summary>
internal sealed class AesMessageFormatter : MessageFormatter
{
    private readonly StandardMessageFormatter inner;
    private readonly byte[] key;
    private readonly byte[] initialIV;
    private long outgoingCount;
    private long incomingCount;

    public AesMessageFormatter(byte[] key, byte[] initialIV) : this(key, initialIV, 1000)
    {
    }
    public AesMessageFormatter(byte[] key, byte[] initialIV, int protocolVersion)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        if (initialIV == null || initialIV.Length != 16)
            throw new ArgumentException("The IV must be 16 bytes.", nameof(initialIV));

        using (var sha = SHA256.Create())
            this.key = sha.ComputeHash(key);
        this.initialIV = (byte[])initialIV.Clone();
        this.inner = new StandardMessageFormatter(protocolVersion);
    }

    public override Stream GetOutgoingMessageStream(AgentType agentType, int messageTypeCode, Stream messageData)
    {
        using var plain = this.inner.GetOutgoingMessageStream(agentType, messageTypeCode, messageData);
        using var aes = this.CreateAes(Interlocked.Increment(ref this.outgoingCount));
        using var encryptor = aes.CreateEncryptor();
        var data = ((MemoryStream)plain).ToArray();
        return new MemoryStream(encryptor.TransformFinalBlock(data, 0, data.Length), false);
    }
    public override AgentMessageContainer GetIncomingMessage(Stream messageBody)
    {
        using var cipher = new MemoryStream();
        messageBody.CopyTo(cipher);
        using var aes = this.CreateAes(Interlocked.Increment(ref this.incomingCount));
        using var decryptor = aes.CreateDecryptor();
        byte[] plain;
        try
        {
            plain = decryptor.TransformFinalBlock(cipher.GetBuffer(), 0, (int)cipher.Length);
        }
        catch (CryptographicException ex)
        {
            throw new AgentConnectionException(AgentConnectionError.InvalidMessageData, "The message could not be decrypted; check the encryption key.", ex);
        }
        return this.inner.GetIncomingMessage(new MemoryStream(plain, false));
    }

    private Aes CreateAes(long counter)
    {
        var aes = Aes.Create();
        aes.Key = this.key;
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        var seed = (byte[])this.initialIV.Clone();
        var counterBytes = BitConverter.GetBytes(counter);
        for (int i = 0; i < 8; i++)
            seed[i] ^= counterBytes[i];
        using (var ecb = aes.CreateEncryptor())
            aes.IV = ecb.TransformFinalBlock(seed, 0, 16);

        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        return aes;
    }
}
