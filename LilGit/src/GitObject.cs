/*
 * Base type for Git objects, where identity rests only on the SHA-1 object id. Equality, the
 * operators and the hash code all compare Id. Subclasses supply Type and can use TryGetNextLine to
 * walk newline-separated content.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using static LilGit.GitSnapshotWriter;

namespace LilGit;

public abstract class GitObject : IEquatable<GitObject>
{
    private protected GitObject(in GitSha1ObjectId id)
    {
        Id = id;
    }

    /// <summary>
    /// Two null references compare equal. A null left operand never reaches Equals.
    /// </summary>
    public static bool operator ==(GitObject a, GitObject b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(GitObject a, GitObject b) => !(a == b);

    public GitSha1ObjectId Id { get; }

    public bool Equals(GitObject? other) => other is not null && Id == other.Id;
    /// <summary>
    /// Sealed so subclasses cannot depart from id-based equality and hashing.
    /// </summary>
    public sealed override bool Equals(object? obj) => Equals(obj as GitObject);
    public sealed override int GetHashCode() => Id.GetHashCode();

    public override string ToString()
        => Id.ToString("7");

    public abstract GitObjectType Type { get; }

    /// <summary>
    /// Splits at the first '\n' and drops the newline. For example, "a\nb" gives "a" and then "b",
    /// and then false. A trailing "a\n" gives "a" followed by false, not an empty line.
    /// </summary>
    private protected static bool TryGetNextLine(ref ReadOnlySpan<byte> remainder, out ReadOnlySpan<byte> line)
    {
        if (remainder.IsEmpty)
        {
            line = default;
            return false;
        }

        var newlineIndex = remainder.IndexOf((byte)'\n');

        if (newlineIndex >= 0)
        {
            line = remainder.Slice(0, newlineIndex);
            remainder = remainder.Slice(newlineIndex + 1);
        }
        else
        {
            line = remainder;
            remainder = default;
        }

        return true;
    }
}
