using Privobex.Agents.Commands;

namespace Privobex.Agents;

/// <summary>
/// A file opened on an agent: reads, writes and length changes are commands at the stream's
/// position, and disposing closes the file on the agent.
/// </summary>
internal sealed class RemoteFileStream : Stream
{
    /// <summary>The most one read asks the agent for.</summary>
    private const int MaxReadLength = 1024 * 1024;

    private readonly PrivobexAgentClientBase client;
    private readonly Guid fileId;
    private readonly FileAccess access;
    private long length;
    private long position;
    private bool disposed;

    private RemoteFileStream(PrivobexAgentClientBase client, Guid fileId, long length, FileAccess access)
    {
        this.client = client;
        this.fileId = fileId;
        this.length = length;
        this.access = access;
    }

    public override bool CanRead => !this.disposed && this.access.HasFlag(FileAccess.Read);
    public override bool CanWrite => !this.disposed && this.access.HasFlag(FileAccess.Write);
    public override bool CanSeek => !this.disposed;
    public override long Length => this.length;
    public override long Position
    {
        get => this.position;
        set => this.position = value >= 0 ? value : throw new ArgumentOutOfRangeException(nameof(value));
    }

    public static async Task<RemoteFileStream> OpenAsync(PrivobexAgentClientBase client, string path, FileMode fileMode, FileAccess fileAccess, CancellationToken cancellationToken = default)
    {
        var opened = await client.ExecuteCommandAsync(
            new FileOpenCommand
            {
                FileName = path,
                FileMode = fileMode,
                FileAccess = fileAccess,
                FileShare = fileAccess == FileAccess.Read ? FileShare.Read : FileShare.None
            },
            cancellationToken
        ).ConfigureAwait(false);

        var stream = new RemoteFileStream(client, opened.Item1, opened.Item2, fileAccess);
        if (fileMode == FileMode.Append)
            stream.position = stream.length;
        return stream;
    }

    public override int Read(byte[] buffer, int offset, int count) => this.ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        this.CheckAccess(FileAccess.Read);
        if (count == 0)
            return 0;

        var data = await this.client.ExecuteCommandAsync(
            new FileReadCommand { FileId = this.fileId, Offset = this.position, Length = Math.Min(count, MaxReadLength) },
            cancellationToken
        ).ConfigureAwait(false);

        Array.Copy(data, 0, buffer, offset, data.Length);
        this.position += data.Length;
        return data.Length;
    }
    public override void Write(byte[] buffer, int offset, int count) => this.WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        this.CheckAccess(FileAccess.Write);
        if (count == 0)
            return;

        await this.client.ExecuteCommandAsync(
            new FileWriteCommand { FileId = this.fileId, Offset = this.position, Data = buffer.AsSpan(offset, count).ToArray() },
            cancellationToken
        ).ConfigureAwait(false);

        this.position += count;
        this.length = Math.Max(this.length, this.position);
    }
    public override void SetLength(long value)
    {
        this.CheckAccess(FileAccess.Write);
        this.client.ExecuteCommandAsync(new FileSetLengthCommand { FileId = this.fileId, Length = value }).GetAwaiter().GetResult();
        this.length = value;
    }
    public override long Seek(long offset, SeekOrigin origin)
    {
        return this.Position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => this.position + offset,
            _ => this.length + offset
        };
    }
    public override void Flush()
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            this.disposed = true;
            if (disposing)
                this.client.ExecuteCommandAsync(new FileCloseCommand { FileId = this.fileId }).GetAwaiter().GetResult();
        }

        base.Dispose(disposing);
    }

    private void CheckAccess(FileAccess needed)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(RemoteFileStream));
        if (!this.access.HasFlag(needed))
            throw new NotSupportedException("The file was not opened for " + needed.ToString().ToLowerInvariant() + "ing.");
    }
}
