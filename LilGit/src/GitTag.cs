/*
 * Builds a tag object from its raw body: header lines name the target object, its type, the tag
 * name and the tagger, and the text after the first blank line becomes the message. Parse reads
 * lines through GitObject.TryGetNextLine, fills locals, and calls the private constructor only at
 * the end.
 */
using System.Diagnostics.CodeAnalysis;

namespace LilGit;

public sealed class GitTag : GitObject, IGitParsableObject<GitTag>
{
    private GitTag(
        in GitSha1ObjectId id,
        in GitSha1ObjectId targetId,
        GitObjectType targetType,
        string tag,
        GitUserAction? tagger,
        string message) : base(in id)
    {
        TargetId = targetId;
        TargetType = targetType;
        Tag = tag;
        Tagger = tagger;
        Message = message;
    }

    public override GitObjectType Type => GitObjectType.Tag;

    public GitSha1ObjectId TargetId { get; }

    public GitObjectType TargetType { get; }

    public string Tag { get; }

    public GitUserAction? Tagger { get; }

    public string Message { get; }

    private static ReadOnlySpan<byte> ObjectLiteral => "object "u8;
    private static ReadOnlySpan<byte> TypeLiteral => "type "u8;
    private static ReadOnlySpan<byte> TagLiteral => "tag "u8;
    /// <summary>
    /// The trailing spaces keep the prefixes apart: a tagger line does not start with "tag "
    /// because its fourth byte is 'g', so the order of the checks below does not matter.
    /// </summary>
    private static ReadOnlySpan<byte> TaggerLiteral => "tagger "u8;

    static GitTag IGitParsableObject<GitTag>.Parse(in GitSha1ObjectId id, ReadOnlySpan<byte> data)
    {
        bool gotTarget = false;
        GitSha1ObjectId targetId = default;
        GitObjectType targetType = GitObjectType.Unknown;
        string? tag = null;
        GitUserAction? tagger = null;

        var span = data;
        // A repeated object, tag or tagger line throws InvalidDataException, and lines with any
        // other prefix are skipped.
        while (GitObject.TryGetNextLine(ref span, out var line))
        {
            // The empty line ends the header; span then holds what follows it, which becomes the
            // message.
            if (line.IsEmpty)
                break;
            if (line.StartsWith(ObjectLiteral))
            {
                if (gotTarget)
                    throw new InvalidDataException();
                if (!GitSha1ObjectId.TryParse(line[ObjectLiteral.Length..], out targetId))
                    throw new InvalidDataException();
                gotTarget = true;
            }
            else if (line.StartsWith(TypeLiteral))
            {
                if (targetType != GitObjectType.Unknown)
                    throw new InvalidDataException();
                var ttype = line[TypeLiteral.Length..];
                // A type name other than the four known headers leaves targetType as Unknown
                // without an error.
                if (ttype.SequenceEqual(GitRepository.CommitHeader))
                    targetType = GitObjectType.Commit;
                else if (ttype.SequenceEqual(GitRepository.TreeHeader))
                    targetType = GitObjectType.Tree;
                else if (ttype.SequenceEqual(GitRepository.BlobHeader))
                    targetType = GitObjectType.Blob;
                else if (ttype.SequenceEqual(GitRepository.TagHeadder))
                    targetType = GitObjectType.Tag;
            }
            else if (line.StartsWith(TagLiteral))
            {
                if (tag != null)
                    throw new InvalidDataException();
                tag = System.Text.Encoding.UTF8.GetString(line[TagLiteral.Length..]);
            }
            else if (line.StartsWith(TaggerLiteral))
            {
                if (tagger != null)
                    throw new InvalidDataException();
                tagger = GitUserAction.Parse(line[TaggerLiteral.Length..]);
            }
        }
        // Only the object line is required: a missing tag line yields an empty name, and a missing
        // tagger leaves Tagger null.
        if (!gotTarget)
            throw new InvalidDataException();
        return new GitTag(in id, in targetId, targetType, tag ?? string.Empty, tagger, System.Text.Encoding.UTF8.GetString(span));
    }
}
