using System.IO.Compression;
using System.Security.Cryptography;

namespace LilGit.Pack;

/// <summary>
/// Writes a version 2 packfile of whole (undeltified) objects. Entries are collected until
/// <see cref="Complete"/>, which writes the header with the final count, the entries and the
/// SHA-1 trailer to the target stream.
/// </summary>
internal sealed class PackFileWriter(Stream stream)
{
    private readonly MemoryStream entries = new();
    private int count;

    public void WriteObject(GitPackedObjectType type, ReadOnlySpan<byte> data)
    {
        if (type is not (GitPackedObjectType.Commit or GitPackedObjectType.Tree or GitPackedObjectType.Blob or GitPackedObjectType.Tag))
            throw new ArgumentOutOfRangeException(nameof(type));

        PackFormat.WriteEntryHeader(entries, type, data.Length);
        using (var zlib = new ZLibStream(entries, CompressionLevel.Optimal, leaveOpen: true))
            zlib.Write(data);
        count++;
    }

    public void Complete()
    {
        using var header = new MemoryStream(12);
        header.Write(PackFormat.PackSignature);
        header.WriteBigEndian(2);
        header.WriteBigEndian(count);

        using var sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        sha1.AppendData(header.GetBuffer(), 0, (int)header.Length);
        sha1.AppendData(entries.GetBuffer(), 0, (int)entries.Length);

        stream.Write(header.GetBuffer(), 0, (int)header.Length);
        stream.Write(entries.GetBuffer(), 0, (int)entries.Length);
        stream.Write(sha1.GetHashAndReset());
    }
}
