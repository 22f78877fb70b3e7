/*
 * Splits a byte stream into lines at each '\n' byte and passes every decoded line to the callback.
 * Bytes after the last newline are held in remainder and joined to the front of the next chunk.
 * Flush hands over whatever is still held once the stream ends.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Privobex.Agents.Ssh
{
    internal sealed class LineDecoder
    {
        private readonly Encoding encoding;
        /// <summary>
        /// Bytes seen after the last '\n' so far. They are copied out of the caller's buffer, so
        /// the caller may reuse that buffer after Write returns.
        /// </summary>
        private readonly List<byte> remainder;
        private readonly Action<string>? lineDecoded;

        public LineDecoder(Action<string>? lineDecoded, Encoding encoding)
        {
            this.encoding = encoding;
            this.remainder = [];
            this.lineDecoded = lineDecoded;
        }

        public void Write(IntPtr buffer, int count)
        {
            if (count <= 0 || this.lineDecoded == null)
                return;

            // Copies the unmanaged bytes into a managed array so that the byte[] overload can
            // split them.
            var managedBuffer = new byte[count];
            Marshal.Copy(buffer, managedBuffer, startIndex: 0, length: count);
            this.Write(managedBuffer, 0, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (count == 0 || this.lineDecoded == null)
                return;

            var lineStart = offset;
            var lines = new List<ArraySegment<byte>>();

            // Only '\n' ends a line and is dropped. A '\r' before it stays at the end of the
            // decoded text.
            for (int i = offset; i < offset + count; i++)
            {
                if (buffer[i] == '\n')
                {
                    lines.Add(new ArraySegment<byte>(buffer, lineStart, i - lineStart));
                    lineStart = i + 1;
                }
            }

            if (lines.Count > 0)
            {
                var firstFullLine = 0;
                // Held bytes belong in front of the first new line. Example: "ab" then "c\nd"
                // emits "abc" and keeps "d".
                if (this.remainder.Count > 0)
                {
                    this.remainder.AddRange(lines[0]);
                    this.lineDecoded(this.encoding.GetString(this.remainder.ToArray()));
                    this.remainder.Clear();

                    firstFullLine = 1;
                }

                for (var i = firstFullLine; i < lines.Count; i++)
                {
                    var line = lines[i];
                    this.lineDecoded(this.encoding.GetString(line.Array!, line.Offset, line.Count));
                }
            }

            // The tail after the last newline is copied, because it may be completed by a later
            // Write.
            for (var i = lineStart; i < offset + count; i++)
                this.remainder.Add(buffer[i]);
        }

        /// <summary>
        /// Emits the held bytes as one last line. Nothing is emitted when no bytes are held.
        /// </summary>
        public void Flush()
        {
            if (this.remainder.Count > 0 && this.lineDecoded != null)
            {
                this.lineDecoded(this.encoding.GetString(this.remainder.ToArray()));
                this.remainder.Clear();
            }
        }
    }
}
