using Privobex.Serialization;

namespace Privobex.Agents.Commands;

/// <summary>
/// Replaces an agent's assemblies and extension files. Assemblies are sent gzip-compressed; an
/// extension entry without a stream marks that extension for deletion.
/// </summary>
[AgentCommand(AgentCommandType.UpdateAgent)]
internal sealed class UpdateAgentCommand : AgentCommand, IDisposable
{
    public AgentType AgentType { get; set; }
    public string InstanceId { get; set; }
    public UpdateFile[] Assemblies { get; set; } = [];
    public UpdateFile[] Extensions { get; set; } = [];
    /// <summary>When set, writes the assemblies section (in the format of <see cref="WriteFiles"/>) instead of <see cref="Assemblies"/>.</summary>
    public Action<Stream> WriteAssemblies { get; set; }

    public void Dispose()
    {
        foreach (var file in this.Assemblies.Concat(this.Extensions))
            file.Stream?.Dispose();
    }

    /// <summary>Count, then per file: name, last write time (UTC ticks), a presence flag, and the length-prefixed data.</summary>
    internal static void WriteFiles(Stream stream, IReadOnlyCollection<UpdateFile> files)
    {
        using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true);
        writer.Flush();
        SlimBinaryFormatter.WriteLength(stream, files.Count);
        foreach (var file in files)
        {
            writer.Write(file.Name);
            writer.Write(file.LastWriteTimeUtc.ToUniversalTime().Ticks);
            writer.Write(file.Stream != null);
            if (file.Stream != null)
            {
                writer.Write(file.Stream.Length - file.Stream.Position);
                writer.Flush();
                file.Stream.CopyTo(stream);
            }
            writer.Flush();
        }
    }
    internal static UpdateFile[] ReadFiles(Stream stream)
    {
        using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true);
        var files = new UpdateFile[SlimBinaryFormatter.ReadLength(stream)];
        for (int i = 0; i < files.Length; i++)
        {
            var name = reader.ReadString();
            var time = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            Stream data = null;
            if (reader.ReadBoolean())
                data = new MemoryStream(reader.ReadBytes((int)reader.ReadInt64()), false);
            files[i] = new UpdateFile(name, time, data);
        }
        return files;
    }

    protected override void Serialize(Stream stream)
    {
        using (var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true))
        {
            writer.Write((byte)this.AgentType);
            CommandSerialization.WriteNullableString(writer, this.InstanceId);
        }

        if (this.WriteAssemblies != null)
            this.WriteAssemblies(stream);
        else
            WriteFiles(stream, this.Assemblies);

        WriteFiles(stream, this.Extensions);
    }
    protected override void Deserialize(Stream stream)
    {
        using (var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true))
        {
            this.AgentType = (AgentType)reader.ReadByte();
            this.InstanceId = CommandSerialization.ReadNullableString(reader);
        }

        this.Assemblies = ReadFiles(stream);
        this.Extensions = ReadFiles(stream);
    }

    public sealed record UpdateFile(string Name, DateTime LastWriteTimeUtc, Stream Stream);
}
