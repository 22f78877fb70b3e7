using System.Numerics;
using System.Runtime.InteropServices;

namespace LilGit;

public readonly partial struct GitSha1ObjectId
{
    /// <summary>
    /// Orders ids by their raw bytes, first byte first, which is the order Git sorts object names in
    /// pack indexes.
    /// </summary>
    public int CompareTo(GitSha1ObjectId other) =>
        MemoryMarshal.AsBytes(new ReadOnlySpan<GitSha1ObjectId>(in this))
            .SequenceCompareTo(MemoryMarshal.AsBytes(new ReadOnlySpan<GitSha1ObjectId>(in other)));

    /// <summary>
    /// Writes the id as lowercase hex. The format is the number of hex digits to write ("7" gives
    /// the short form, "2" the loose-object directory name); an empty format writes all 40.
    /// </summary>
    public bool TryFormat(Span<char> destination, out int charsWritten, ReadOnlySpan<char> format, IFormatProvider? provider)
    {
        int digits = 40;
        if (!format.IsEmpty && (!int.TryParse(format, out digits) || digits < 1 || digits > 40))
            throw new FormatException("Format must be the number of hex digits to write (1-40).");

        if (destination.Length < digits)
        {
            charsWritten = 0;
            return false;
        }

        ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<GitSha1ObjectId>(in this));
        for (int i = 0; i < digits; i++)
        {
            int b = bytes[i / 2];
            destination[i] = FormatHexDigit((i & 1) == 0 ? b >> 4 : b & 0xF);
        }

        charsWritten = digits;
        return true;
    }

    /// <summary>
    /// True when <paramref name="c"/> lies in lo..hi; value is then its distance from lo.
    /// </summary>
    private static bool IsBetween<TChar>(TChar c, char lo, char hi, out int value)
        where TChar : IBinaryInteger<TChar>
    {
        value = int.CreateTruncating(c) - lo;
        return (uint)value <= (uint)(hi - lo);
    }
}
