// net48 lacks these members of later runtimes; this assembly's files call them.
namespace Privobex.BuildMaster.Extensibility;

internal static class Polyfills
{
    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object argument, string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
        }
    }

    extension(Convert)
    {
        /// <summary>Upper-case hexadecimal digits of the bytes.</summary>
        public static string ToHexString(byte[] inArray)
        {
            ArgumentNullException.ThrowIfNull(inArray, nameof(inArray));
            var text = new System.Text.StringBuilder(inArray.Length * 2);
            foreach (var b in inArray)
                text.Append(b.ToString("X2"));
            return text.ToString();
        }

        /// <summary>The bytes of a string of hexadecimal digit pairs.</summary>
        public static byte[] FromHexString(string s)
        {
            ArgumentNullException.ThrowIfNull(s, nameof(s));
            if (s.Length % 2 != 0)
                throw new FormatException("The input is not a valid hex string as its length is not a multiple of 2.");
            var bytes = new byte[s.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(s.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            return bytes;
        }
    }

    public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
            return false;
        dictionary.Add(key, value);
        return true;
    }
    public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        => dictionary.TryGetValue(key, out var value) ? value : default;

    public static string[] Split(this string s, char separator, StringSplitOptions options = StringSplitOptions.None) => s.Split(new[] { separator }, options);
    public static string[] Split(this string s, string separator, StringSplitOptions options = StringSplitOptions.None) => s.Split(new[] { separator }, options);
    public static bool StartsWith(this string s, char value) => s.Length > 0 && s[0] == value;
    public static bool EndsWith(this string s, char value) => s.Length > 0 && s[s.Length - 1] == value;
}
