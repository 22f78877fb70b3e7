// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>An in-memory stream.</summary>
public class SlimMemoryStream : MemoryStream
{
    public SlimMemoryStream()
    {
    }

    public SlimMemoryStream(int capacity) : base(capacity)
    {
    }

    public SlimMemoryStream(byte[] buffer) : base(buffer)
    {
    }

    public SlimMemoryStream(byte[] buffer, bool writable) : base(buffer, writable)
    {
    }
}
