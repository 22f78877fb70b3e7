namespace LilGit.Pack;

/// <summary>
/// One object read from a pack, with its deltas already applied: the offset of its entry in the
/// pack, its resolved type, its id, its content and the CRC-32 of its packed entry (0 when the
/// entry was read again out of sequence).
/// </summary>
internal readonly struct PackFileItem(long offset, GitPackedObjectType type, in GitSha1ObjectId hash, ReadOnlyMemory<byte> data, uint crc32)
{
    public long Offset { get; } = offset;
    public GitPackedObjectType Type { get; } = type;
    public GitSha1ObjectId Hash { get; } = hash;
    public ReadOnlyMemory<byte> Data { get; } = data;
    public uint Crc32 { get; } = crc32;

    /// <summary>
    /// Writes the "type size\0" header that precedes the content in a loose object and in the
    /// preimage of its id.
    /// </summary>
    public void WriteEntryHeader(Stream stream)
    {
        stream.Write(Type switch
        {
            GitPackedObjectType.Commit => GitRepository.CommitHeader,
            GitPackedObjectType.Tree => GitRepository.TreeHeader,
            GitPackedObjectType.Blob => GitRepository.BlobHeader,
            GitPackedObjectType.Tag => GitRepository.TagHeadder,
            _ => throw new InvalidOperationException("Only resolved objects have an entry header.")
        });
        Span<byte> size = stackalloc byte[16];
        size[0] = (byte)' ';
        Data.Length.TryFormat(size[1..], out int written);
        size[written + 1] = 0;
        stream.Write(size[..(written + 2)]);
    }
}
