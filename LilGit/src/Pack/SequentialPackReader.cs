using System.Collections;
using System.IO.Compression;
using LilGit.Buffers;

namespace LilGit.Pack;

/// <summary>
/// Reads a packfile from front to back (as it downloads) and yields every object in it with its
/// deltas applied and its id computed. Bases of ofs-deltas and ref-deltas come from an LRU cache
/// of recent objects, else are read again from the pack; ref-delta bases missing from the pack
/// (a thin pack) come from <see cref="Repository"/>. An object whose base comes later in the pack
/// is yielded after the others.
/// </summary>
internal sealed class SequentialPackReader : IEnumerable<PackFileItem>
{
    private readonly bool stopAtTrailer;
    private readonly ItemOffsetCache cache = new();
    private readonly Dictionary<GitSha1ObjectId, long> offsets = [];
    private bool enumerated;

    /// <param name="stream">The pack, positioned at its start.</param>
    /// <param name="stopAtTrailer">When true, reading stops before the pack's SHA-1 trailer and leaves
    /// the base stream there, for the caller to read and compare with <see cref="PackChecksum"/>;
    /// when false, the trailer is read and checked here.</param>
    /// <param name="repository">The repository holding the bases of a thin pack, or null.</param>
    public SequentialPackReader(SequentialPackReaderStream stream, bool stopAtTrailer, GitRepository? repository)
    {
        PackStream = stream;
        this.stopAtTrailer = stopAtTrailer;
        Repository = repository;

        Span<byte> header = stackalloc byte[12];
        stream.ReadExactly(header);
        Count = PackFormat.ParsePackHeader(header);
    }

    public int Count { get; }

    public SequentialPackReaderStream PackStream { get; }

    public GitRepository? Repository { get; set; }

    /// <summary>
    /// The SHA-1 of the pack's content, known once every object was read.
    /// </summary>
    public GitSha1ObjectId PackChecksum { get; private set; }

    public uint CacheHits => cache.CacheHits;

    public uint ObjectLookups => cache.TotalCalls;

    public IEnumerator<PackFileItem> GetEnumerator()
    {
        if (enumerated)
            throw new InvalidOperationException("A pack can only be read through once.");
        enumerated = true;

        var stream = PackStream;
        List<(long Offset, uint Crc32, GitSha1ObjectId BaseId)> waiting = [];

        for (int i = 0; i < Count; i++)
        {
            long offset = stream.Position;
            stream.BeginEntry();
            var (type, size) = stream.ReadBinaryObjectHeader();

            GitPackedObjectType resolvedType;
            byte[] data;
            switch (type)
            {
                case GitPackedObjectType.Commit or GitPackedObjectType.Tree or GitPackedObjectType.Blob or GitPackedObjectType.Tag:
                    resolvedType = type;
                    data = Inflate(stream, checked((int)size));
                    break;

                case GitPackedObjectType.OffsetDelta:
                {
                    long baseOffset = offset - stream.ReadVariableLengthOffset();
                    var delta = Inflate(stream, checked((int)size));
                    var baseItem = GetItemAt(baseOffset);
                    (resolvedType, data) = (baseItem.Type, Apply(baseItem.Data.Span, delta));
                    break;
                }

                case GitPackedObjectType.HashDelta:
                {
                    Span<byte> idBytes = stackalloc byte[20];
                    stream.ReadExactly(idBytes);
                    GitSha1ObjectId baseId = new(idBytes);
                    var delta = Inflate(stream, checked((int)size));
                    if (!TryGetBase(baseId, out var baseType, out var baseData))
                    {
                        // Its base may still come later in this pack.
                        waiting.Add((offset, stream.EndEntry(), baseId));
                        continue;
                    }

                    (resolvedType, data) = (baseType, Apply(baseData.Span, delta));
                    break;
                }

                default:
                    throw new InvalidDataException($"Invalid packed object type {(int)type} at offset {offset}.");
            }

            var item = new PackFileItem(offset, resolvedType, GitSha1ObjectId.HashObject(resolvedType, data), data, stream.EndEntry());
            offsets[item.Hash] = offset;
            cache.Add(in item);
            yield return item;
        }

        // Resolve the ref-deltas whose bases came later, as long as that makes progress.
        while (waiting.Count > 0)
        {
            var resolvable = waiting.Where(w => offsets.ContainsKey(w.BaseId)).ToList();
            if (resolvable.Count == 0)
                throw new InvalidDataException($"Packfile is missing the delta base {waiting[0].BaseId}.");

            foreach (var w in resolvable)
            {
                waiting.Remove(w);
                var read = GetItemAt(w.Offset);
                var item = new PackFileItem(w.Offset, read.Type, read.Hash, read.Data, w.Crc32);
                offsets[item.Hash] = w.Offset;
                yield return item;
            }
        }

        PackChecksum = stream.Finish();
        if (!stopAtTrailer)
        {
            Span<byte> trailer = stackalloc byte[20];
            stream.ReadExactly(trailer);
            if (new GitSha1ObjectId(trailer) != PackChecksum)
                throw new InvalidDataException("Packfile checksum validation failed.");
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Inflates one entry of known size and reads on to the end of its zlib stream, so the
    /// position ends exactly at the next entry.
    /// </summary>
    private static byte[] Inflate(Stream stream, int size)
    {
        var data = new byte[size];
        using var zlib = new ZLibStream(stream, CompressionMode.Decompress, leaveOpen: true);
        zlib.ReadExactly(data);
        Span<byte> extra = stackalloc byte[1];
        if (zlib.Read(extra) != 0)
            throw new InvalidDataException("Packed object is larger than its header says.");
        return data;
    }

    private static byte[] Apply(ReadOnlySpan<byte> baseData, byte[] delta)
    {
        var result = new byte[PackFormat.GetDeltaResultSize(delta)];
        PackFormat.ApplyDelta(baseData, delta, result);
        return result;
    }

    private bool TryGetBase(in GitSha1ObjectId id, out GitPackedObjectType type, out ReadOnlyMemory<byte> data)
    {
        if (offsets.TryGetValue(id, out var offset))
        {
            var item = GetItemAt(offset);
            (type, data) = (item.Type, item.Data);
            return true;
        }

        if (Repository is not null && Repository.TryReadEntry<PreallocatedBuffer>(in id, out var entry))
        {
            (type, data) = (entry.type, entry.buffer.Data);
            return true;
        }

        type = default;
        data = default;
        return false;
    }

    /// <summary>
    /// Gets the resolved object whose entry starts at <paramref name="offset"/>, from the cache or
    /// by reading the entry (and its bases) again.
    /// </summary>
    private PackFileItem GetItemAt(long offset)
    {
        if (cache.TryGetValue(offset, out var cached))
            return cached;

        Span<byte> header = stackalloc byte[64];
        int headerRead = PackStream.ReadAt(offset, header);
        int headerLength = PackFormat.ParseEntryHeader(header[..headerRead], out var type, out int size, out long baseDistance, out var baseId);

        byte[] data;
        using (var zlib = new ZLibStream(PackStream.OpenAt(offset + headerLength), CompressionMode.Decompress))
        {
            data = new byte[size];
            zlib.ReadExactly(data);
        }

        if (type == GitPackedObjectType.OffsetDelta)
        {
            var baseItem = GetItemAt(offset - baseDistance);
            (type, data) = (baseItem.Type, Apply(baseItem.Data.Span, data));
        }
        else if (type == GitPackedObjectType.HashDelta)
        {
            if (!TryGetBase(baseId, out var baseType, out var baseData))
                throw new InvalidDataException($"Packfile is missing the delta base {baseId}.");
            (type, data) = (baseType, Apply(baseData.Span, data));
        }

        var item = new PackFileItem(offset, type, GitSha1ObjectId.HashObject(type, data), data, 0);
        cache.Add(in item);
        return item;
    }
}
