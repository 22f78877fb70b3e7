/*
 * Wraps a blob's raw bytes and can recognize when those bytes form a Git LFS pointer, extracting
 * its object id and size.
 */
namespace LilGit;

public sealed class GitBlob : GitObject
{
    internal GitBlob(in GitSha1ObjectId id, ReadOnlyMemory<byte> content) : base(in id) =>
        Content = content;

    public ReadOnlyMemory<byte> Content { get; }

    public override GitObjectType Type => GitObjectType.Blob;

    private static ReadOnlySpan<byte> LfsVersionField => "version https://git-lfs.github.com/spec/v1\n"u8;
    private static ReadOnlySpan<byte> OidField => "oid "u8;
    private static ReadOnlySpan<byte> SizeField => "size "u8;

    /// <summary>
    /// Probes the current blob's data to determine if the blob
    /// describes an LFS pointer.
    /// </summary>
    public bool TryGetLfsPointer(out GitLfsObject lfsPointer)
    {
        ReadOnlySpan<byte> data = this.Content.Span;
        // Requires the exact version line, then the oid line, then the size line, each ending in a
        // newline, with nothing between them.
        if (data.StartsWith(LfsVersionField))
        {
            data = data.Slice(LfsVersionField.Length);
            if (data.StartsWith(OidField))
            {
                data = data.Slice(OidField.Length);
                var eol = data.IndexOf((byte)'\n');
                // eol > 0 rejects an empty oid value; a missing newline gives -1 and also fails.
                if (eol > 0)
                {
                    string oid = System.Text.Encoding.UTF8.GetString(data.Slice(0, eol).Trim((byte)' '));
                    // Only the sha256: prefix is stripped, so "oid sha256:ab12" yields "ab12"
                    // while any other prefix stays in the string.
                    if (oid.StartsWith("sha256:"))
                        oid = oid.Substring("sha256:".Length);
                    data = data.Slice(eol + 1);
                    if (data.StartsWith(SizeField))
                    {
                        data = data.Slice(SizeField.Length);
                        eol = data.IndexOf((byte)'\n');
                        // Spaces around the number are trimmed before parsing; "size 1024\n" gives
                        // 1024, while a size line without a trailing newline fails.
                        if (eol > 0 && long.TryParse(data.Slice(0, eol).Trim((byte)' '), out long size))
                        {
                            lfsPointer = new GitLfsObject(oid, size);
                            return true;
                        }
                    }
                }
            }
        }
        lfsPointer = default;
        return false;
    }
}
