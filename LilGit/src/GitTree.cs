/*
 * Decodes a tree object's body into an immutable list of entries, each stored as an ASCII octal
 * mode, a space, a name ended by a zero byte, and a 20-byte raw object ID. A truncated or
 * malformed entry throws FormatException; empty data gives an empty tree.
 */
using System.Collections.Immutable;

namespace LilGit;

public sealed class GitTree : GitObject, IGitParsableObject<GitTree>
{
    internal GitTree(in GitSha1ObjectId id, ImmutableArray<GitTreeEntry> entries) : base(in id)
    {
        Entries = entries;
    }

    public ImmutableArray<GitTreeEntry> Entries { get; }

    public override GitObjectType Type => GitObjectType.Tree;

    static GitTree IGitParsableObject<GitTree>.Parse(in GitSha1ObjectId id, ReadOnlySpan<byte> data)
    {
        var builder = ImmutableArray.CreateBuilder<GitTreeEntry>();
        ReadOnlySpan<byte> buffer = data;
        while (!buffer.IsEmpty)
        {
            int index = buffer.IndexOf((byte)' ');
            if (index < 0)
                throw new FormatException();
            GitFileMode mode;
            if (!TryParseOctal(buffer[0..index], out uint m))
                throw new FormatException();
            mode = (GitFileMode)m;
            buffer = buffer[(index + 1)..];
            index = buffer.IndexOf((byte)'\0');
            if (index < 0)
                throw new FormatException();
            var name = System.Text.Encoding.UTF8.GetString(buffer[0..index]);
            buffer = buffer[(index + 1)..];
            if (buffer.Length < 20)
                throw new FormatException();
            GitSha1ObjectId targetId = new(buffer[0..20]);
            buffer = buffer[20..];
            builder.Add(new GitTreeEntry(in targetId, mode, name));
        }
        return new GitTree(in id, builder.ToImmutable());
    }

    /// <summary>
    /// Reads digits from the last one backwards, placing each in its own 3-bit group; for example
    /// "100644" gives 4, 4 &lt;&lt; 3, 6 &lt;&lt; 6 and 1 &lt;&lt; 15, totalling 33188. An empty
    /// span yields 0.
    /// </summary>
    private static bool TryParseOctal(ReadOnlySpan<byte> buffer, out uint value)
    {
        value = 0;
        for (int i = 1; i <= buffer.Length; i++)
        {
            if (buffer[^i] is < (byte)'0' or > (byte)'9') return false;
            value |= (uint)(buffer[^i] - '0') << ((i - 1) * 3);
        }
        return true;
    }
}
