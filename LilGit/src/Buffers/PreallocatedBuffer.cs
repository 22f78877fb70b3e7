/*
 * Buffer backed by a fresh managed array of exactly the requested size; needs no disposal.
 */
namespace LilGit.Buffers;

internal readonly struct PreallocatedBuffer(int size) : IPreallocatedBuffer<PreallocatedBuffer>
{
    public Memory<byte> Data => buffer;

    public static PreallocatedBuffer Create(int size) => new(size);

    private readonly byte[] buffer = new byte[size];
}
