// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Runtime.Serialization.Formatters.Binary;

namespace Privobex.Serialization;

/// <summary>
/// Compact binary serialization used by agent messages: 7-bit encoded lengths, and objects written
/// with the runtime's binary formatter behind a one-byte null marker.
/// </summary>
public static class SlimBinaryFormatter
{
    public static void WriteLength(Stream stream, int length)
    {
        if (length < 0)
            throw new ArgumentOutOfRangeException(nameof(length));
        uint value = (uint)length;
        while (value >= 0x80)
        {
            stream.WriteByte((byte)(value | 0x80));
            value >>= 7;
        }
        stream.WriteByte((byte)value);
    }
    public static int ReadLength(Stream stream)
    {
        int result = 0;
        for (int shift = 0; shift < 35; shift += 7)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            result |= (b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                return result;
        }
        throw new InvalidDataException("Invalid length.");
    }
    public static void Serialize(object value, Stream stream)
    {
        if (value == null)
        {
            stream.WriteByte(0);
            return;
        }
        stream.WriteByte(1);
        new BinaryFormatter().Serialize(stream, value);
    }
    public static object Deserialize(Stream stream)
    {
        int marker = stream.ReadByte();
        if (marker <= 0)
            return null;
        return new BinaryFormatter().Deserialize(stream);
    }
    public static byte[] SerializeToByteArray(object value)
    {
        using var buffer = new MemoryStream();
        Serialize(value, buffer);
        return buffer.ToArray();
    }
    public static object DeserializeFromByteArray(byte[] data)
    {
        using var buffer = new MemoryStream(data, false);
        return Deserialize(buffer);
    }
}
