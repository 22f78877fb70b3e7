// Replacement for the maker's core library: only the members this product calls.
using System.Text.Json;

namespace Privobex.IO;

/// <summary>
/// A <see cref="Utf8JsonReader"/> over a stream: the stream is read in blocks as tokens are
/// needed, and a value that <see cref="ParseValue"/> or <see cref="Skip"/> takes whole is read in
/// full first (the buffer grows to hold it).
/// </summary>
public ref struct Utf8JsonStreamReader
{
    private readonly Stream stream;
    private byte[] buffer;
    private int length;
    private bool isFinalBlock;
    private Utf8JsonReader reader;
    // Where reading of the current token began, and the reader state there, so that a value can be
    // read again from its first byte once more of the stream is in the buffer.
    private JsonReaderState tokenState;
    private int tokenOffset;

    public Utf8JsonStreamReader(Stream stream, int bufferSize = 64 * 1024)
    {
        this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        this.buffer = new byte[Math.Max(bufferSize, 16)];
        this.length = 0;
        this.isFinalBlock = false;
        this.tokenState = default;
        this.tokenOffset = 0;
        this.reader = default;
        this.Fill(0, default);
    }

    public JsonTokenType TokenType => this.reader.TokenType;

    public bool Read()
    {
        while (true)
        {
            var before = this.reader.CurrentState;
            int beforeOffset = (int)this.reader.BytesConsumed;
            if (this.reader.Read())
            {
                this.tokenState = before;
                this.tokenOffset = beforeOffset;
                return true;
            }
            if (this.isFinalBlock)
                return false;
            // A failed Read leaves the reader where it was: keep what it has not consumed.
            this.Fill((int)this.reader.BytesConsumed, this.reader.CurrentState);
            this.tokenOffset = 0;
        }
    }

    /// <summary>Skips the current value (for a property name, its value), reading as much of the stream as that needs.</summary>
    public void Skip()
    {
        this.EnsureWholeValue();
        this.reader.Skip();
    }

    /// <summary>The current value (for a property name, its value) as an element; the reader moves past it.</summary>
    public JsonElement ParseValue()
    {
        this.EnsureWholeValue();
        return JsonElement.ParseValue(ref this.reader);
    }

    public bool ValueTextEquals(ReadOnlySpan<byte> utf8Text) => this.reader.ValueTextEquals(utf8Text);
    public string GetString() => this.reader.GetString();
    public int GetInt32() => this.reader.GetInt32();
    public long GetInt64() => this.reader.GetInt64();
    public decimal GetDecimal() => this.reader.GetDecimal();
    public double GetDouble() => this.reader.GetDouble();
    public bool GetBoolean() => this.reader.GetBoolean();
    public DateTime GetDateTime() => this.reader.GetDateTime();
    public Guid GetGuid() => this.reader.GetGuid();
    public byte[] GetBytesFromBase64() => this.reader.GetBytesFromBase64();

    /// <summary>Reads more of the stream until the current value lies whole in the buffer, from its first byte.</summary>
    private void EnsureWholeValue()
    {
        while (true)
        {
            var probe = this.reader;
            if (probe.TrySkip())
                return;
            if (this.isFinalBlock)
                throw new JsonException("The JSON ended inside a value.");

            this.Fill(this.tokenOffset, this.tokenState);
            this.tokenOffset = 0;
            if (!this.reader.Read())
                throw new JsonException("The JSON token could not be read again.");
        }
    }

    /// <summary>Keeps the buffer from <paramref name="keepFrom"/> on, reads more after it, and restarts the reader there with <paramref name="state"/>.</summary>
    private void Fill(int keepFrom, JsonReaderState state)
    {
        int leftover = this.length - keepFrom;
        if (leftover > 0 && keepFrom > 0)
            Buffer.BlockCopy(this.buffer, keepFrom, this.buffer, 0, leftover);
        if (leftover == this.buffer.Length)
            Array.Resize(ref this.buffer, this.buffer.Length * 2);

        this.length = leftover;
        while (this.length < this.buffer.Length && !this.isFinalBlock)
        {
            int read = this.stream.Read(this.buffer, this.length, this.buffer.Length - this.length);
            if (read == 0)
                this.isFinalBlock = true;
            else
                this.length += read;
        }

        this.reader = new Utf8JsonReader(this.buffer.AsSpan(0, this.length), this.isFinalBlock, state);
    }
}
