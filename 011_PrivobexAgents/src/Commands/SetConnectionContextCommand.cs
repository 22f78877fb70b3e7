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
