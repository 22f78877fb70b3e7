using System.Buffers.Binary;
using System.IO.Compression;
using LilGit.Buffers;
using Microsoft.Win32.SafeHandles;

namespace LilGit.Pack;

/// <summary>
/// Reads objects from a packfile by id, through its version 2 index (.idx beside the .pack).
/// Deltas are resolved against their bases in the same pack or, for a ref-delta whose base is not
/// in it, in the repository. Reads are positional, so one reader serves several threads.
/// </summary>
internal sealed class PackFileReader : IDisposable
{
    private const int FanoutOffset = 8;
    private const int NamesOffset = FanoutOffset + 256 * 4;

    private readonly SafeFileHandle pack;
    private readonly byte[] index;
    private readonly GitRepository repository;

    private PackFileReader(SafeFileHandle pack, byte[] index, GitRepository repository)
    {
        this.pack = pack;
        this.index = index;
        this.repository = repository;
        ObjectCount = checked((int)BinaryPrimitives.ReadUInt32BigEndian(index.AsSpan(FanoutOffset + 255 * 4)));
    }

    public int ObjectCount { get; }

    public static PackFileReader Open(string packPath, GitRepository repository)
    {
        var index = File.ReadAllBytes(Path.ChangeExtension(packPath, ".idx"));
        if (index.Length < NamesOffset + 40 || !index.AsSpan().StartsWith(PackIndexWriter.IndexSignature)
            || BinaryPrimitives.ReadUInt32BigEndian(index.AsSpan(4)) != 2)
        {
            throw new InvalidDataException($"{packPath}: unsupported pack index (only version 2 is read).");
        }

        var pack = File.OpenHandle(packPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, FileOptions.RandomAccess);
        try
        {
            Span<byte> header = stackalloc byte[12];
            if (RandomAccess.Read(pack, header, 0) != 12)
                throw new InvalidDataException($"{packPath}: truncated packfile.");
            var count = PackFormat.ParsePackHeader(header);

            var reader = new PackFileReader(pack, index, repository);
            if (reader.ObjectCount != count)
                throw new InvalidDataException($"{packPath}: index and packfile disagree on the object count.");
            return reader;
        }
        catch
        {
            pack.Dispose();
            throw;
        }
    }

    public IEnumerable<GitSha1ObjectId> GetAllObjectIds()
    {
        for (int i = 0; i < ObjectCount; i++)
            yield return new GitSha1ObjectId(index.AsSpan(NamesOffset + i * 20, 20));
    }

    public bool TryReadObject<TBuffer>(in GitSha1ObjectId id, out (GitPackedObjectType type, TBuffer buffer) entry)
        where TBuffer : struct, IPreallocatedBuffer<TBuffer>
    {
        if (!TryFindOffset(in id, out long offset))
        {
            entry = default;
            return false;
        }

        entry = ReadAt<TBuffer>(offset);
        return true;
    }

    public void Dispose() => pack.Dispose();

    private bool TryFindOffset(in GitSha1ObjectId id, out long offset)
    {
        Span<byte> key = stackalloc byte[20];
        id.WriteTo(key);

        // The fan-out gives the range of ids that start with the same byte.
        int lo = key[0] == 0 ? 0 : (int)BinaryPrimitives.ReadUInt32BigEndian(index.AsSpan(FanoutOffset + (key[0] - 1) * 4));
        int hi = (int)BinaryPrimitives.ReadUInt32BigEndian(index.AsSpan(FanoutOffset + key[0] * 4));
        while (lo < hi)
        {
            int mid = (lo + hi) >>> 1;
            int cmp = index.AsSpan(NamesOffset + mid * 20, 20).SequenceCompareTo(key);
            if (cmp == 0)
            {
                int offsetsStart = NamesOffset + ObjectCount * 24;
                uint small = BinaryPrimitives.ReadUInt32BigEndian(index.AsSpan(offsetsStart + mid * 4));
                offset = (small & 0x80000000u) == 0
                    ? small
                    : BinaryPrimitives.ReadInt64BigEndian(index.AsSpan(offsetsStart + ObjectCount * 4 + (int)(small & 0x7FFFFFFFu) * 8));
                return true;
            }

            if (cmp < 0)
                lo = mid + 1;
            else
                hi = mid;
        }

        offset = 0;
        return false;
    }

    private (GitPackedObjectType type, TBuffer buffer) ReadAt<TBuffer>(long offset)
        where TBuffer : struct, IPreallocatedBuffer<TBuffer>
    {
        Span<byte> header = stackalloc byte[64];
        int headerRead = RandomAccess.Read(pack, header, offset);
        int headerLength = PackFormat.ParseEntryHeader(header[..headerRead], out var type, out int size, out long baseDistance, out var baseId);

        if (type is not (GitPackedObjectType.OffsetDelta or GitPackedObjectType.HashDelta))
        {
            var buffer = TBuffer.Create(size);
            Inflate(offset + headerLength, buffer.Data.Span);
            return (type, buffer);
        }

        var delta = new byte[size];
        Inflate(offset + headerLength, delta);

        (GitPackedObjectType type, PreallocatedBuffer buffer) baseEntry;
        if (type == GitPackedObjectType.OffsetDelta)
        {
            baseEntry = ReadAt<PreallocatedBuffer>(offset - baseDistance);
        }
        else if (TryFindOffset(in baseId, out long baseOffset))
        {
            baseEntry = ReadAt<PreallocatedBuffer>(baseOffset);
        }
        else if (!repository.TryReadEntry(in baseId, out baseEntry))
        {
            throw new InvalidDataException($"Delta base {baseId} not found.");
        }

        var result = TBuffer.Create(PackFormat.GetDeltaResultSize(delta));
        PackFormat.ApplyDelta(baseEntry.buffer.Data.Span, delta, result.Data.Span);
        return (baseEntry.type, result);
    }

    private void Inflate(long offset, Span<byte> destination)
    {
        using var zlib = new ZLibStream(new PositionalStream(pack, offset), CompressionMode.Decompress);
        zlib.ReadExactly(destination);
    }

    /// <summary>
    /// Reads the pack from a given offset with positional reads, which leave the handle shared.
    /// </summary>
    private sealed class PositionalStream(SafeFileHandle handle, long position) : Stream
    {
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => position; set => throw new NotSupportedException(); }

        public override int Read(Span<byte> buffer)
        {
            int read = RandomAccess.Read(handle, buffer, position);
            position += read;
            return read;
        }

        public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
