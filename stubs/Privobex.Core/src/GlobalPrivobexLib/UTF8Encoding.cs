// Replacement for the maker's core library: only the members this product calls.
namespace PrivobexLib;

/// <summary>
/// <see cref="Privobex.PrivobexLib.UTF8Encoding"/> (UTF-8 without a byte order mark) for the files
/// that import the top-level PrivobexLib namespace and call UTF8Encoding.GetString/GetBytes.
/// </summary>
public static class UTF8Encoding
{
    public static string GetString(byte[] bytes) => Privobex.PrivobexLib.UTF8Encoding.GetString(bytes);
    public static byte[] GetBytes(string s) => Privobex.PrivobexLib.UTF8Encoding.GetBytes(s);
    public static int GetByteCount(string s) => Privobex.PrivobexLib.UTF8Encoding.GetByteCount(s);
}
