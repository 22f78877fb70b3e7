using System.Buffers;
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Security.Cryptography;

namespace LilGit;

/// <summary>
/// Represents a 20-byte SHA-1 object ID used by Git.
/// </summary>
/// <remarks>
/// Stored inline (no allocation), with zero-allocation formatting/parsing via spans.
/// </remarks>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public readonly partial struct GitSha1ObjectId :
    IEquatable<GitSha1ObjectId>,
    IComparable,
    IComparable<GitSha1ObjectId>,
    ISpanFormattable,
    ISpanParsable<GitSha1ObjectId>,
    IUtf8SpanParsable<GitSha1ObjectId>,
    IComparisonOperators<GitSha1ObjectId, GitSha1ObjectId, bool>
{
    /// <summary>
    /// Fixed 20-byte inline buffer; with Size = 20 on the struct, the whole value is exactly the
    /// raw hash bytes, which lets equality, hashing and writing reinterpret the struct directly as
    /// bytes or uints.
    /// </summary>
    [InlineArray(20)]
    private struct HashValue
    {
        private byte value;
    }

    /// <summary>
    /// The only field, at offset 0, so reading or writing the struct as 20 bytes copies the hash in
    /// order with no padding.
    /// </summary>
    [FieldOffset(0)]
    private readonly HashValue value;

    #region Constructors & Equality

    /// <summary>
    /// Constructs a new structure from a 20-byte buffer.
    /// </summary>
    public GitSha1ObjectId(scoped ReadOnlySpan<byte> buffer)
    {
        // MemoryMarshal.Read would accept a longer span and read only its first 20 bytes, so the
        // exact-length check is what rejects oversized input.
        if (buffer.Length != 20)
            ThrowInvalidBufferLength();
        this = MemoryMarshal.Read<GitSha1ObjectId>(buffer);
    }

    /// <summary>
    /// Constructs a new structure from a 40-character hexadecimal string.
    /// </summary>
    /// <exception cref="FormatException">Invalid hex character.</exception>
    public GitSha1ObjectId(string hash)
    {
        ArgumentNullException.ThrowIfNull(hash);
        // The length is checked here so a wrong-length string raises ArgumentException, while a
        // bad hex digit raises FormatException below.
        if (hash.Length != 40)
            throw new ArgumentException("String must be exactly 40 hex characters.");
        if (!TryParse(hash, out this))
            throw new FormatException("Invalid character in hash.");
    }

    public static bool operator ==(GitSha1ObjectId left, GitSha1ObjectId right) => left.Equals(right);

    public static bool operator !=(GitSha1ObjectId left, GitSha1ObjectId right) => !(left == right);

    public static bool operator <(GitSha1ObjectId left, GitSha1ObjectId right) => left.CompareTo(right) < 0;

    public static bool operator <=(GitSha1ObjectId left, GitSha1ObjectId right) => left.CompareTo(right) <= 0;

    public static bool operator >(GitSha1ObjectId left, GitSha1ObjectId right) => left.CompareTo(right) > 0;

    public static bool operator >=(GitSha1ObjectId left, GitSha1ObjectId right) => left.CompareTo(right) >= 0;


    /// <summary>
    /// Exposes the leading hash byte, which is the first byte of the raw ID.
    /// </summary>
    internal byte FirstByte => value[0];

    #endregion

    /// <summary>
    /// Copies the object ID into a 20-byte buffer.
    /// </summary>
    public void WriteTo(Span<byte> buffer)
    {
        if (buffer.Length < 20)
            throw new ArgumentException("Buffer is not large enough.");
        MemoryMarshal.Write(buffer, in Unsafe.AsRef(in this));
    }

    /// <summary>
    /// Returns a new array containing the 20 bytes of this ID.
    /// </summary>
    public byte[] ToArray()
    {
        byte[] result = new byte[20];
        WriteTo(result);
        return result;
    }

    /// <summary>
    /// Compares the 20 bytes as one 16-byte vector plus a 4-byte tail when SIMD is available,
    /// otherwise as five 4-byte words; both paths cover all 20 bytes exactly.
    /// </summary>
    public bool Equals(GitSha1ObjectId other)
    {
        if (Vector128.IsHardwareAccelerated)
        {
            ref byte p0 = ref Unsafe.As<GitSha1ObjectId, byte>(ref Unsafe.AsRef(in this));
            ref byte p1 = ref Unsafe.As<GitSha1ObjectId, byte>(ref other);
            // Unaligned reads are required because the struct has no alignment guarantee beyond a
            // single byte.
            Vector128<byte> v0 = Unsafe.ReadUnaligned<Vector128<byte>>(ref p0);
            Vector128<byte> v1 = Unsafe.ReadUnaligned<Vector128<byte>>(ref p1);
            uint tail0 = Unsafe.ReadUnaligned<uint>(ref Unsafe.Add(ref p0, 16));
            uint tail1 = Unsafe.ReadUnaligned<uint>(ref Unsafe.Add(ref p1, 16));
            return Vector128.EqualsAll(v0, v1) && tail0 == tail1;
        }
        else
        {
            // Fallback path: 20 bytes split into five uints (5 x 4 = 20), compared one word at a
            // time.
            ref uint p0 = ref Unsafe.As<GitSha1ObjectId, uint>(ref Unsafe.AsRef(in this));
            ref uint p1 = ref Unsafe.As<GitSha1ObjectId, uint>(ref other);

            if (p0 != p1) return false;
            if (Unsafe.Add(ref p0, 1) != Unsafe.Add(ref p1, 1)) return false;
            if (Unsafe.Add(ref p0, 2) != Unsafe.Add(ref p1, 2)) return false;
            if (Unsafe.Add(ref p0, 3) != Unsafe.Add(ref p1, 3)) return false;
            if (Unsafe.Add(ref p0, 4) != Unsafe.Add(ref p1, 4)) return false;
            return true;
        }
    }

    public override bool Equals([NotNullWhen(true)] object? obj) =>
            obj is GitSha1ObjectId value && Equals(value);

    /// <summary>
    /// Uses the first 4 bytes of the hash as the hash code; SHA-1 output is already evenly spread,
    /// so no mixing is done.
    /// </summary>
    public override int GetHashCode() => MemoryMarshal.Cast<GitSha1ObjectId, int>(new ReadOnlySpan<GitSha1ObjectId>(in this))[0];

    public string ToString(string? format, IFormatProvider? formatProvider = null)
    {
        // 40 chars fits two hex digits per byte (20 x 2); the formatter writes into this stack
        // buffer, so no extra allocation is made before the final string.
        Span<char> stack = stackalloc char[40];
        ((GitSha1ObjectId)this).TryFormat(stack, out int written, format, null);
        return stack[..written].ToString();
    }

    public override string ToString() => ToString(null, null);

    /// <summary>
    /// Computes the SHA‑1 checksum of an arbitrary byte span.
    /// Uses SHA1.HashData (direct‑to‑span hashing).
    /// </summary>
    public static GitSha1ObjectId HashData(scoped ReadOnlySpan<byte> source)
    {
        // SkipInit is sound here because SHA1.HashData writes all 20 bytes of the destination.
        Unsafe.SkipInit(out GitSha1ObjectId value);
        SHA1.HashData(source, MemoryMarshal.AsBytes(new Span<GitSha1ObjectId>(ref value)));
        return value;
    }

    /// <summary>
    /// Hashes a Git object (blob, tree, commit or tag) the same way Git does.
    /// </summary>
    /// <param name="type">Object type.</param>
    /// <param name="data">The object's raw content (without type header).</param>
    /// <returns>The object ID.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Invalid <paramref name="type"/>.</exception>
    internal static GitSha1ObjectId HashObject(Pack.GitPackedObjectType type, ReadOnlyMemory<byte> data)
    {
        // Local function to write header directly into buffer
        int writeEntryHeader(Span<byte> buffer, Pack.GitPackedObjectType type, int dataLength)
        {
            // Git hashes "<type> <decimal length>\0" followed by the content, e.g. a 12-byte blob
            // is hashed as "blob 12\0" plus the 12 bytes.
            ReadOnlySpan<byte> typeSpan = type switch
            {
                Pack.GitPackedObjectType.Commit => GitRepository.CommitHeader,
                Pack.GitPackedObjectType.Tree => GitRepository.TreeHeader,
                Pack.GitPackedObjectType.Blob => GitRepository.BlobHeader,
                Pack.GitPackedObjectType.Tag => GitRepository.TagHeadder,
                _ => throw new ArgumentOutOfRangeException("Type")
            };
            typeSpan.CopyTo(buffer);
            buffer[typeSpan.Length] = (byte)' ';
            dataLength.TryFormat(buffer[(typeSpan.Length + 1)..], out int written);
            buffer[typeSpan.Length + written + 1] = 0;
            // Total header length is the type name, one space, the digits and the NUL terminator,
            // hence the +2.
            return typeSpan.Length + written + 2;
        }

        // 64 bytes is enough for the longest type name, a space, at most 10 digits of an int
        // length and the NUL.
        byte[] source = ArrayPool<byte>.Shared.Rent(64);
        int headerLength = writeEntryHeader(source, type, data.Length);
        GitSha1ObjectId hash = default;
        // Hashes header and content as one stream, so the content is not copied into a combined
        // buffer.
        SHA1.HashData(new Pack.StreamWithHeader(source.AsMemory(0, headerLength), data),
            MemoryMarshal.AsBytes(new Span<GitSha1ObjectId>(ref hash)));
        // The rented buffer is only returned on success; if HashData throws, it is left for the
        // garbage collector.
        ArrayPool<byte>.Shared.Return(source);
        return hash;
    }

    /// <summary>
    /// Formats a 4‑bit nibble (0–15) into a hex digit ('0'–'9', 'a'–'f').
    /// </summary>
    private static char FormatHexDigit(int d) => (char)(d < 10 ? '0' + d : 'a' + (d - 10));

    /// <summary>
    /// Generic over char and byte so UTF-16 and UTF-8 input share one parser; anything other than
    /// exactly 40 hex digits is rejected.
    /// </summary>
    private static bool TryParseInternal<TChar>(in ReadOnlySpan<TChar> s, out GitSha1ObjectId value)
    where TChar : IBinaryInteger<TChar>
    {
        if (s.Length != 40)
        {
            value = default;
            return false;
        }
        Span<byte> hashBytes = stackalloc byte[20];
        for (int i = 0; i < s.Length; i += 2)
        {
            if (!TryParseNibble(s[i], out int hi) ||
                !TryParseNibble(s[i + 1], out int low))
            {
                value = default;
                return false;
            }
            // Each pair of digits becomes one byte, high nibble first, e.g. "a3" gives 0xA3.
            hashBytes[i / 2] = (byte)((hi << 4) | low);
        }
        value = new(hashBytes);
        return true;
    }

    /// <summary>
    /// Parses a single hex character (0‑9, a‑f, A‑F) into a nibble value 0–15.
    /// </summary>
    private static bool TryParseNibble<TChar>(TChar nibble, out int value)
    where TChar : IBinaryInteger<TChar>
    {
        // The letter branches add 10 to the 0-5 offset; "> 0" is always true after that and only
        // exists to fold the addition into the expression.
        return (IsBetween(nibble, '0', '9', out value)) ||
        ((IsBetween(nibble, 'a', 'f', out value) || IsBetween(nibble, 'A', 'F', out value)) &&
        ((value += 10) > 0));
    }

    #region Parsers

    int IComparable.CompareTo(object? obj)
    {
        // A null argument sorts before any ID, which matches the IComparable convention.
        if (obj is null) return 1;
        if (obj is GitSha1ObjectId id)
        {
            return CompareTo(id);
        }
        else throw new ArgumentException("Argument must be GitSha1ObjectId.");
    }

    /// <summary>
    /// Parses a span of characters into an ObjectId.
    /// </summary>
    /// <param name="s">The character span to parse.</param>
    /// <param name="provider">The format provider (ignored).</param>
    /// <returns>The parsed hash.</returns>
    /// <exception cref="FormatException">Thrown when the span is not a valid 40-character hexadecimal string.</exception>
    public static GitSha1ObjectId Parse(ReadOnlySpan<char> s, IFormatProvider? provider = null) => TryParse(s, out var result) ? result : throw new FormatException("Invalid sha1 hash.");

    static bool ISpanParsable<GitSha1ObjectId>.TryParse(ReadOnlySpan<char> s, IFormatProvider? provider, [MaybeNullWhen(false)] out GitSha1ObjectId result) => TryParse(s, out result);

    /// <summary>
    /// Tries to parse a span of characters into an ObjectId.
    /// </summary>
    public static bool TryParse(ReadOnlySpan<char> s, [MaybeNullWhen(false)] out GitSha1ObjectId result) => TryParseInternal<char>(s, out result);

    public static GitSha1ObjectId Parse(string s, IFormatProvider? provider = null)
    {
        ArgumentNullException.ThrowIfNull(s);
        return Parse(s.AsSpan(), null);
    }

    /// <summary>
    /// A null string becomes an empty span, which fails the length check instead of throwing.
    /// </summary>
    public static bool TryParse([NotNullWhen(true)] string? s, [MaybeNullWhen(false)] out GitSha1ObjectId result) => TryParse(s.AsSpan(), out result);

    /// <summary>
    /// Parses a UTF8 byte span containing hexadecimal characters into an ObjectId.
    /// </summary>
    public static GitSha1ObjectId Parse(ReadOnlySpan<byte> utf8Text, IFormatProvider? provider = null) => TryParse(utf8Text, out var result) ? result : throw new FormatException("Invalid sha1 hash.");

    /// <summary>
    /// Tries to parse a UTF8 byte span containing hexadecimal characters into an ObjectId.
    /// </summary>
    public static bool TryParse(ReadOnlySpan<byte> utf8Text, [MaybeNullWhen(false)] out GitSha1ObjectId result) => TryParseInternal<byte>(utf8Text, out result);

    /// <summary>
    /// Implements IParsable interface.
    /// </summary>
    static bool IParsable<GitSha1ObjectId>.TryParse([NotNullWhen(true)] string? s, IFormatProvider? provider, [MaybeNullWhen(false)] out GitSha1ObjectId result) => TryParse(s, out result);

    /// <summary>
    /// Implements IUtf8SpanParsable interface.
    /// </summary>
    static bool IUtf8SpanParsable<GitSha1ObjectId>.TryParse(ReadOnlySpan<byte> utf8Text, IFormatProvider? provider, [MaybeNullWhen(false)] out GitSha1ObjectId result)
        => TryParse(utf8Text, out result);

    [DoesNotReturn]
    internal static void ThrowInvalidBufferLength() => throw new ArgumentException("Buffer must be exactly 20 bytes long.");

    #endregion
}
