/*
 * Exposes a stream held in a remote PowerShell session as a local Stream: each member runs a short
 * script against the session variable $s and turns the script output into a .NET result. Each call
 * clears the session's pending commands, adds one script (plus parameters where needed), invokes
 * it and throws if the run reported errors, so calls must not overlap on one instance. Reads come
 * back as a base64 string and writes go out as a byte-array parameter. Disposing runs the close
 * script and then releases the session.
 */
using System.Management.Automation;
using Privobex.Diagnostics;

#nullable disable

namespace Privobex.Agents.PowerShell;

internal sealed class PowerShellFileStream : Stream
{
    /// <summary>
    /// Owned by this stream: both dispose paths dispose it once the close script has run.
    /// </summary>
    private readonly AgentPowerShellSession session;
    private readonly FileAccess fileAccess;
    private bool disposed;

    public PowerShellFileStream(AgentPowerShellSession session, FileAccess fileAccess)
    {
        this.session = session;
        this.fileAccess = fileAccess;
    }

    /// <summary>
    /// Only the access flags given to the constructor decide these; the remote stream is not asked.
    /// </summary>
    public override bool CanRead => this.fileAccess.HasFlag(FileAccess.Read);
    public override bool CanWrite => this.fileAccess.HasFlag(FileAccess.Write);
    /// <summary>
    /// Always reported as seekable; Seek, Position and Length are forwarded to $s without a local
    /// check.
    /// </summary>
    public override bool CanSeek => true;
    /// <summary>
    /// The first output object is cast directly, so the script must return a long here.
    /// </summary>
    public override long Length => (long)this.Invoke("$s.Length")!;
    public override long Position
    {
        get => (long)this.Invoke("$s.Position")!;
        set => this.Invoke($"$s.Position = {value}");
    }

    public override void Flush() => this.Invoke("$s.Flush()");
    public override Task FlushAsync(CancellationToken cancellationToken) => this.InvokeAsync("$s.Flush()");
    /// <summary>
    /// The enum name is written into the script, e.g. Seek(10, SeekOrigin.Current) runs $s.Seek(10,
    /// [System.IO.SeekOrigin]::Current), and the returned long is the new position.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin) => (long)this.Invoke($"$s.Seek({offset}, [System.IO.SeekOrigin]::{origin})")!;
    public override void SetLength(long value) => this.Invoke($"$s.SetLength({value})");

    public override int Read(byte[] buffer, int offset, int count)
    {
        // PreRead validates the arguments and queues the read script; false means count is 0, so
        // no remote call is made and 0 is returned.
        if (!this.PreRead(buffer, offset, count))
            return 0;

        return PostRead(buffer, offset, count, this.session.PowerShell.InvokeInternalSync());
    }
    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        if (!this.PreRead(buffer, offset, count))
            return 0;

        return PostRead(buffer, offset, count, await this.session.PowerShell.InvokeInternalAsync().ConfigureAwait(false));
    }

    public override int ReadByte() => (int)this.Invoke("$s.ReadByte()")!;

    public override void Write(byte[] buffer, int offset, int count)
    {
        ArgumentNullException.ThrowIfNull(buffer);
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        if (offset + count > buffer.Length)
            throw new ArgumentException("Invalid length.");

        if (count == 0)
            return;

        // Clears commands left from an earlier call so only this write's script runs.
        this.session.PowerShell.Commands.Clear();
        byte[] data = buffer;
        // Sends only the requested slice: with offset 10 and count 5 on a 100-byte buffer, a new
        // 5-byte array is copied; a whole buffer is passed as is.
        if (offset != 0 || count != buffer.Length)
        {
            data = new byte[count];
            Buffer.BlockCopy(buffer, offset, data, 0, count);
        }

        this.session.PowerShell.AddScript(Scripts.WriteToStream);
        this.session.PowerShell.AddParameter("data", data);
        this.session.PowerShell.InvokeInternalSync().ThrowIfAnyErrors();
    }
    public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(buffer);
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        if (offset + count > buffer.Length)
            throw new ArgumentException("Invalid length.");

        if (count == 0)
            return;

        this.session.PowerShell.Commands.Clear();
        byte[] data = buffer;
        if (offset != 0 || count != buffer.Length)
        {
            data = new byte[count];
            Buffer.BlockCopy(buffer, offset, data, 0, count);
        }

        this.session.PowerShell.AddScript(Scripts.WriteToStream);
        this.session.PowerShell.AddParameter("data", data);

        var result = await this.session.PowerShell.InvokeInternalAsync().ConfigureAwait(false);
        result.ThrowIfAnyErrors();
    }

    public override void WriteByte(byte value) => this.Invoke($"$s.WriteByte({value})");

    public async ValueTask DisposeAsync() // net48: Stream and TextWriter have no DisposeAsync to override
    {
        if (!this.disposed)
        {
            // The finally block disposes the session even if the close script throws.
            try
            {
                await this.InvokeAsync(Scripts.CloseStream).ConfigureAwait(false);
            }
            finally
            {
                this.session.Dispose();
            }
            this.disposed = true;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                try
                {
                    this.Invoke(Scripts.CloseStream);
                }
                finally
                {
                    this.session.Dispose();
                }
            }
            this.disposed = true;
        }
        base.Dispose(disposing);
    }

    private bool PreRead(byte[] buffer, int offset, int count)
    {
        ArgumentNullException.ThrowIfNull(buffer);
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        if (offset + count > buffer.Length)
            throw new ArgumentException("Invalid length.");

        if (count == 0)
            return false;

        // Reads into a fresh array of count bytes and emits two outputs: the int returned by
        // $s.Read and the whole array as base64. For count 4096 and 100 bytes read, the outputs
        // are 100 and the base64 of all 4096 bytes.
        string script = $$"""
        $b = [System.Array]::CreateInstance([System.Byte], {{count}})
        $s.Read($b, 0, $b.Length)
        [System.Convert]::ToBase64String($b)
        """;

        this.session.PowerShell.Commands.Clear();
        this.session.PowerShell.AddScript(script);
        return true;
    }
    /// <summary>
    /// Expects exactly the two outputs of the read script and copies only the first bytesRead
    /// decoded bytes into buffer at offset, so the unfilled tail of the remote array is dropped.
    /// </summary>
    private static int PostRead(byte[] buffer, int offset, int count, PowerShellOutput results)
    {
        results.ThrowIfAnyErrors();
        if (results.Output.Count != 2)
            throw new InvalidOperationException("Incorrect number of outputs received.");

        int bytesRead = (int)results.Output[0].BaseObject!;
        byte[] remoteData = Convert.FromBase64String((string)results.Output[1].BaseObject!);
        Buffer.BlockCopy(remoteData, 0, buffer, offset, bytesRead);
        return bytesRead;
    }
    /// <summary>
    /// Runs one script synchronously and returns the base object of its first output, or null when
    /// the script produced none.
    /// </summary>
    private object? Invoke(string script)
    {
        this.session.PowerShell.Commands.Clear();
        this.session.PowerShell.AddScript(script);
        var output = this.session.PowerShell.InvokeInternalSync();
        output.ThrowIfAnyErrors();
        return output.Output.FirstOrDefault()?.BaseObject;
    }
    /// <summary>
    /// Same clear, add, invoke and error-check order as Invoke, awaited instead.
    /// </summary>
    private async Task<object?> InvokeAsync(string script)
    {
        this.session.PowerShell.Commands.Clear();
        this.session.PowerShell.AddScript(script);
        var output = await this.session.PowerShell.InvokeInternalAsync().ConfigureAwait(false);
        output.ThrowIfAnyErrors();
        return output.Output.FirstOrDefault()?.BaseObject;
    }
}
