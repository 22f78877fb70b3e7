using System.Runtime.InteropServices;
using System.Security;

namespace Privobex.Agents.Commands;

/// <summary>Field encodings shared by the session commands.</summary>
internal static class CommandSerialization
{
    public static void WriteNullableString(BinaryWriter writer, string value)
    {
        writer.Write(value != null);
        if (value != null)
            writer.Write(value);
    }
    public static string ReadNullableString(BinaryReader reader) => reader.ReadBoolean() ? reader.ReadString() : null;

    public static void WriteSecureString(BinaryWriter writer, SecureString value)
    {
        if (value == null)
        {
            writer.Write(false);
            return;
        }

        var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
        try
        {
            writer.Write(true);
            writer.Write(Marshal.PtrToStringUni(ptr, value.Length));
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }
    public static SecureString ReadSecureString(BinaryReader reader)
    {
        if (!reader.ReadBoolean())
            return null;

        var secure = new SecureString();
        foreach (var c in reader.ReadString())
            secure.AppendChar(c);
        secure.MakeReadOnly();
        return secure;
    }
}
