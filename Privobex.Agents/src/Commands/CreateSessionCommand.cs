using System.Security;

namespace Privobex.Agents.Commands;

/// <summary>Opens a session on a pull agent's shared connection; the response is the session id (never 0).</summary>
[AgentCommand(AgentCommandType.CreateSession)]
internal sealed class CreateSessionCommand : AgentCommand<int>
{
    public AgentType Product { get; set; }
    public string InstanceId { get; set; }
    public string UserName { get; set; }
    public SecureString Password { get; set; }
    public bool Isolated { get; set; }

    public override void SerializeResponse(Stream stream, int result) => stream.WriteInt32(result);
    public override int DeserializeResponse(Stream stream) => stream.ReadInt32();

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
