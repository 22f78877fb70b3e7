namespace System.IO.Compression;

/// <summary>
/// net48 has no BrotliStream: this one is the served BrotliSharpLib port, with the constructors
/// this part calls (levels as .NET maps them to Brotli quality). Reads are served from a buffer
/// the port fills in large blocks, as the port does not return from small reads.
/// </summary>
internal sealed class BrotliStream : BrotliSharpLib.BrotliStream
{
    private byte[]? pending;
    private int pendingOffset;
    private int pendingCount;
    private bool ended;

    public BrotliStream(Stream stream, CompressionMode mode, bool leaveOpen = false)
        : base(stream, mode, leaveOpen)
    {
    }
    public BrotliStream(Stream stream, CompressionLevel compressionLevel, bool leaveOpen = false)
        : base(stream, CompressionMode.Compress, leaveOpen)
    {
        this.SetQuality(compressionLevel switch
        {
            CompressionLevel.NoCompression => 0,
            CompressionLevel.Fastest => 1,
            _ => 4
        });
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (count == 0)
            return 0;

        if (this.pendingCount == 0)
        {
            if (this.ended)
                return 0;

            this.pending ??= new byte[81920];
            this.pendingOffset = 0;
            this.pendingCount = base.Read(this.pending, 0, this.pending.Length);
            if (this.pendingCount == 0)
            {
                this.ended = true;
                return 0;
            }
        }

        int n = Math.Min(count, this.pendingCount);
        Buffer.BlockCopy(this.pending!, this.pendingOffset, buffer, offset, n);
        this.pendingOffset += n;
        this.pendingCount -= n;
        return n;
    }
}
