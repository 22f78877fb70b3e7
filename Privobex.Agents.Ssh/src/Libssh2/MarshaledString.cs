/*
 * Pins a NUL-terminated UTF-8 copy of a string so native calls can read it by pointer and byte
 * length until it is disposed.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Privobex.Agents.Ssh.Libssh2;

internal sealed class MarshaledString : IDisposable
{
    private GCHandle handle;
    private bool disposed;

    public MarshaledString(string s)
    {
        this.Value = s;
        // The extra trailing byte stays zero as the terminator; "é" encodes to 2 bytes, giving a
        // 3-byte array and Length 2.
        var bytes = new byte[new UTF8Encoding(false).GetByteCount(s) + 1];
        new UTF8Encoding(false).GetBytes(s, 0, s.Length, bytes, 0);
        this.handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        this.Length = (uint)(this.handle.Target as byte[])!.Length - 1; // excludes NUL
    }

    ~MarshaledString() => this.Dispose(false);

    public string Value { get; }
    public uint Length { get; }
    public nint Pointer => this.handle.AddrOfPinnedObject();

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (this.disposed)
            return;
        // Frees the pin on both the explicit and finalizer paths.
        this.handle.Free();
        this.disposed = true;
    }
}
