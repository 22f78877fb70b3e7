using System.Buffers.Text;
using System.IO.Compression;
using LilGit.Buffers;
using LilGit.Pack;

namespace LilGit;

public sealed partial class GitRepository
{
    /// <summary>
    /// Reads a loose object: objects/ab/cdef... holds the zlib-compressed "type size\0" header
    /// followed by the content.
    /// </summary>
    internal bool TryReadLooseEntry<TBuffer>(in GitSha1ObjectId id, out (GitPackedObjectType type, TBuffer buffer) entry) where TBuffer : struct, IPreallocatedBuffer<TBuffer>
    {
        var hex = id.ToString();
        var path = Path.Combine(RepositoryPath, "objects", hex[..2], hex[2..]);

        FileStream file;
        try
        {
            file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            entry = default;
            return false;
        }

        using (file)
        using (var zlib = new ZLibStream(file, CompressionMode.Decompress))
        using (var header = new ReusableBuffer(zlib, 32))
        {
            var line = header.ReadUntil(0);
            var space = line.IndexOf((byte)' ');
            if (space < 0 || !Utf8Parser.TryParse(line[(space + 1)..], out int size, out int consumed) || consumed != line.Length - space - 1)
                throw new InvalidDataException($"Loose object {id} has an invalid header.");

            var typeName = line[..space];
            GitPackedObjectType type;
            if (typeName.SequenceEqual(CommitHeader))
                type = GitPackedObjectType.Commit;
            else if (typeName.SequenceEqual(TreeHeader))
                type = GitPackedObjectType.Tree;
            else if (typeName.SequenceEqual(BlobHeader))
                type = GitPackedObjectType.Blob;
            else if (typeName.SequenceEqual(TagHeadder))
                type = GitPackedObjectType.Tag;
            else
                throw new InvalidDataException($"Loose object {id} has an unknown type.");

            var buffer = TBuffer.Create(size);
            zlib.ReadExactly(buffer.Data.Span);
            entry = (type, buffer);
            return true;
        }
    }

    internal static T ParseObject<T>(in GitSha1ObjectId id, ReadOnlySpan<byte> data) where T : IGitParsableObject<T> => T.Parse(in id, data);
}
