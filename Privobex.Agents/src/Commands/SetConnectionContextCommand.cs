using System.Security;

namespace Privobex.Agents.Commands;

/// <summary>Tells a pushed-to agent which product, instance and account the connection is for.</summary>
[AgentCommand(AgentCommandType.SetConnectionContext)]
internal sealed class SetConnectionContextCommand : AgentCommand
{
    public AgentType Product { get; set; }
    public string InstanceId { get; set; }
    public string UserName { get; set; }
    public SecureString Password { get; set; }
    public bool Isolated { get; set; }

    /// <summary>
    /// This agent serves the meta agent and the standard agent under its own account; a product it
    /// doesn't serve is refused in the words the client recognizes, and so is another account.
    /// </summary>
    public override Task ExecuteAsync()
    {
        if (this.Product != AgentType.MetaAgent && this.Product != AgentType.Standard)
            throw new InvalidOperationException($"The {this.Product} agent is not available on this server.");
        if (this.UserName != null || this.Isolated)
            throw new NotSupportedException("This agent does not run commands under another account or in isolation.");

        return Task.CompletedTask;
    }

    protected override void Serialize(Stream stream)
    {
        using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true);
        writer.Write((byte)this.Product);
        CommandSerialization.WriteNullableString(writer, this.InstanceId);
        CommandSerialization.WriteNullableString(writer, this.UserName);
        CommandSerialization.WriteSecureString(writer, this.Password);
        writer.Write(this.Isolated);
    }
    protected override void Deserialize(Stream stream)
    {
        using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true);
        this.Product = (AgentType)reader.ReadByte();
        this.InstanceId = CommandSerialization.ReadNullableString(reader);
        this.UserName = CommandSerialization.ReadNullableString(reader);
        this.Password = CommandSerialization.ReadSecureString(reader);
        this.Isolated = reader.ReadBoolean();
    }
}
