using System;
using System.IO;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents
{
    internal sealed class OpenHostedFile : IDisposable, IAsyncDisposable
    {
        private readonly FileStream fileStream;
        private long position;
        private bool disposed;

        private OpenHostedFile(FileStream fileStream)
        {
            this.fileStream = fileStream;
            this.position = fileStream.Position;
        }

        public long Length => this.fileStream.Length;

        /// <summary>
        /// Seeks only when the requested offset differs from the tracked position, so sequential
        /// reads skip the seek.
        /// </summary>
        public async Task<byte[]> ReadAsync(long offset, int length)
        {
            if (offset != this.position)
            {
                this.fileStream.Position = offset;
                this.position = offset;
            }

            var buffer = new byte[length];
            int actual = await this.fileStream.ReadAsync(buffer.AsMemory(0, length)).ConfigureAwait(false);

            // A short read at end of file shrinks the buffer so callers see the real byte count; 0
            // means end of file.
            if (actual < buffer.Length)
                Array.Resize(ref buffer, actual);

            this.position += actual;
            return buffer;
        }
        public async Task WriteAsync(long offset, ReadOnlyMemory<byte> data)
        {
            if (offset != this.position)
            {
                this.fileStream.Position = offset;
                this.position = offset;
            }

            await this.fileStream.WriteAsync(data).ConfigureAwait(false);
            this.position += data.Length;
        }
        public void SetLength(long length)
        {
            this.fileStream.SetLength(length);
            this.position = this.fileStream.Position;
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.fileStream?.Dispose();
                this.disposed = true;
            }
        }
        public async ValueTask DisposeAsync()
        {
            if (!this.disposed)
            {
                await this.fileStream.DisposeAsync().ConfigureAwait(false);
                this.disposed = true;
            }
        }

        public static OpenHostedFile Open(string fileName, FileMode fileMode, System.IO.FileAccess fileAccess, FileShare fileShare)
        {
            // Opened with FileOptions.Asynchronous so ReadAsync and WriteAsync use true async I/O.
            return new OpenHostedFile(FileEx.Open(fileName, fileMode, fileAccess, fileShare, FileOptions.Asynchronous));
        }
    }
}
