/*
 * Buffer rented from the shared array pool and returned on Dispose. Data is sliced to the
 * requested size because a rented array can be longer. A default instance holds no array, so
 * Dispose skips it.
 */
namespace LilGit.Buffers;

using System.Buffers;

internal readonly struct TemporaryPreallocatedBuffer : IPreallocatedBuffer<TemporaryPreallocatedBuffer>, IDisposable
{
    public TemporaryPreallocatedBuffer(int size)
    {
        buffer = ArrayPool<byte>.Shared.Rent(size);
        Data = buffer.AsMemory(0, size);
    }

    public Memory<byte> Data { get; }

    public static TemporaryPreallocatedBuffer Create(int size) => new(size);

    public void Dispose()
    {
        if (buffer != null)
            ArrayPool<byte>.Shared.Return(buffer);
    }

    private readonly byte[]? buffer;
}
