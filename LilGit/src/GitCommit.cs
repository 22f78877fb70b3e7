/*
 * Holds a commit object and builds one from raw commit bytes. Parse reads header lines up to the
 * first empty line, keeping one tree id, any number of parents and at most one author and
 * committer. The bytes after the headers become the UTF-8 message. A repeated tree, author or
 * committer header, a bad id or a missing tree throws InvalidDataException.
 */
using System.Collections.Immutable;
using System.IO;

namespace LilGit;

public sealed class GitCommit : GitObject, IGitParsableObject<GitCommit>
{
    private static ReadOnlySpan<byte> TreeLiteral => "tree "u8;
    private static ReadOnlySpan<byte> ParentLiteral => "parent "u8;
    private static ReadOnlySpan<byte> AuthorLiteral => "author "u8;
    private static ReadOnlySpan<byte> CommitterLiteral => "committer "u8;

    internal GitCommit(in GitSha1ObjectId id,
        in GitSha1ObjectId treeId,
        IEnumerable<GitSha1ObjectId> parents,
        GitUserAction author,
        GitUserAction committer,
        string message)
        : base(in id)
    {
        this.TreeId = treeId;
        // Parents are copied into an immutable array, so later changes to the passed sequence
        // don't affect the commit.
        this.Parents = parents.ToArray().ToImmutableArray();
        this.Author = author;
        this.Committer = committer;
        this.Message = message;
    }

    public GitSha1ObjectId TreeId { get; }

    public ImmutableArray<GitSha1ObjectId> Parents { get; }

    public GitUserAction Author { get; }
    public GitUserAction Committer { get; }
    public string Message { get; }

    public override GitObjectType Type => GitObjectType.Commit;
    static GitCommit IGitParsableObject<GitCommit>.Parse(in GitSha1ObjectId id, ReadOnlySpan<byte> data)
    {
        bool treeSeen = false;
        GitSha1ObjectId treeId = default;
        List<GitSha1ObjectId> parents = new List<GitSha1ObjectId>(2);
        GitUserAction author = null;
        GitUserAction committer = null;
        ReadOnlySpan<byte> scan = data;
        // The loop stops at the blank line separating headers from the message, or when no line
        // remains; scan is passed by ref, so afterwards it holds only the message bytes.
        while (TryGetNextLine(ref scan, out ReadOnlySpan<byte> entry) && !entry.IsEmpty)
        {
            // Header lines with none of these four prefixes fall through and are skipped.
            if (entry.StartsWith(TreeLiteral))
            {
                if (treeSeen)
                    throw new InvalidDataException();
                if (!GitSha1ObjectId.TryParse(entry.Slice(TreeLiteral.Length), out treeId))
                    throw new InvalidDataException();
                treeSeen = true;
            }
            else if (entry.StartsWith(ParentLiteral))
            {
                // Repeated parent lines are allowed and kept in order, so a merge's first parent
                // stays at index 0.
                if (!GitSha1ObjectId.TryParse(entry.Slice(ParentLiteral.Length), out GitSha1ObjectId parentId))
                    throw new InvalidDataException();
                parents.Add(parentId);
            }
            else if (entry.StartsWith(AuthorLiteral))
            {
                if (author != null)
                    throw new InvalidDataException();
                author = GitUserAction.Parse(entry.Slice(AuthorLiteral.Length), null);
            }
            else if (entry.StartsWith(CommitterLiteral))
            {
                if (committer != null)
                    throw new InvalidDataException();
                committer = GitUserAction.Parse(entry.Slice(CommitterLiteral.Length), null);
            }
        }
        // Author and committer may still be null here if their headers were absent; only a missing
        // tree is rejected.
        if (!treeSeen)
            throw new InvalidDataException();
        return new GitCommit(in id, in treeId, parents, author, committer, System.Text.Encoding.UTF8.GetString(scan));
    }
}
