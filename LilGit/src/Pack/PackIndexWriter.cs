using System.Buffers.Binary;
using System.Security.Cryptography;

namespace LilGit.Pack;

/// <summary>
/// Builds the version 2 index (.idx) of a packfile while reading the pack through once.
/// </summary>
internal static class PackIndexWriter
{
    public static ReadOnlySpan<byte> IndexSignature => [0xFF, (byte)'t', (byte)'O', (byte)'c'];

    /// <summary>
    /// Reads every object of the pack and writes its index: the "\xfftOc" signature and version 2,
    /// the 256-entry fan-out table, the sorted object ids, their CRC-32s, their offsets (31-bit, with
    /// larger ones in a 64-bit table), the pack checksum and the index's own checksum.
    /// </summary>
    /// <param name="repository">The repository holding the bases of a thin pack (null for a clone);
    /// used when the reader was made without one.</param>
    /// <returns>The pack checksum computed while reading (the caller compares it with the trailer).</returns>
    public static GitSha1ObjectId BuildIndex(
        SequentialPackReader reader,
        Stream indexStream,
        IndexProgress? progress,
        GitRepository repository,
        out uint cacheHits,
        out uint objectLookups)
    {
        ArgumentNullException.ThrowIfNull(reader);
        ArgumentNullException.ThrowIfNull(indexStream);
        reader.Repository ??= repository;

        var entries = new List<(GitSha1ObjectId Id, long Offset, uint Crc32)>(reader.Count);
        foreach (var item in reader)
        {
            entries.Add((item.Hash, item.Offset, item.Crc32));
            progress?.Invoke(entries.Count, reader.Count, reader.PackStream.Length);
        }

        entries.Sort((a, b) => a.Id.CompareTo(b.Id));

        using var sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        Span<byte> word = stackalloc byte[8];

        void Write(ReadOnlySpan<byte> data)
        {
            sha1.AppendData(data);
            indexStream.Write(data);
        }

        void WriteUInt32(uint value, Span<byte> buffer)
        {
            BinaryPrimitives.WriteUInt32BigEndian(buffer, value);
            Write(buffer[..4]);
        }

        Write(IndexSignature);
        WriteUInt32(2, word);

        // Fan-out: entry n counts the ids whose first byte is n or less.
        Span<uint> fanout = stackalloc uint[256];
        foreach (var e in entries)
            fanout[e.Id.FirstByte]++;
        for (int i = 1; i < 256; i++)
            fanout[i] += fanout[i - 1];
        foreach (var count in fanout)
            WriteUInt32(count, word);

        Span<byte> id = stackalloc byte[20];
        foreach (var e in entries)
        {
            e.Id.WriteTo(id);
            Write(id);
        }

        foreach (var e in entries)
            WriteUInt32(e.Crc32, word);

        List<long> largeOffsets = [];
        foreach (var e in entries)
        {
            if (e.Offset < 0x80000000L)
            {
                WriteUInt32((uint)e.Offset, word);
            }
            else
            {
                WriteUInt32(0x80000000u | (uint)largeOffsets.Count, word);
                largeOffsets.Add(e.Offset);
            }
        }

        foreach (var offset in largeOffsets)
        {
            BinaryPrimitives.WriteInt64BigEndian(word, offset);
            Write(word);
        }

        var packChecksum = reader.PackChecksum;
        packChecksum.WriteTo(id);
        Write(id);
        indexStream.Write(sha1.GetHashAndReset());

        cacheHits = reader.CacheHits;
        objectLookups = reader.ObjectLookups;
        return packChecksum;
    }
}
