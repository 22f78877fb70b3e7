/*
 * Writes bytes into one fixed, caller-supplied memory region through IBufferWriter and exposes the
 * written prefix as Data. GetMemory hands out the unwritten remainder and throws
 * InvalidDataException when a size hint does not fit, so content that is too large is rejected
 * instead of the region growing.
 */
namespace LilGit.Buffers;

using System.Buffers;
using System.Diagnostics.CodeAnalysis;

internal sealed class ExactBufferWriter : IBufferWriter<byte>
{
    public ExactBufferWriter(Memory<byte> buffer)
    {
        storage = buffer;
    }

    public ReadOnlySpan<byte> Data => storage.Span[..position];

    public void Advance(int count)
    {
        position += count;
    }

    public Memory<byte> GetMemory(int sizeHint = 0)
    {
        // The first test catches an Advance past the end before slicing; e.g. length 10, position
        // 4, hint 7: 7 > 6 throws.
        if (position > storage.Length || sizeHint > storage.Length - position)
            ThrowNewItemTooBigException();

        return storage[position..];
    }

    public Span<byte> GetSpan(int sizeHint = 0) => GetMemory(sizeHint).Span;

    [DoesNotReturn]
    internal static void ThrowNewItemTooBigException()
    {
        throw new InvalidDataException("Item size mismatch.");
    }

    private Memory<byte> storage;
    private int position = 0;
}
