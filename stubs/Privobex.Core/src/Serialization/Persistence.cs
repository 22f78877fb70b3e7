// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Serialization
{
    /// <summary>Stored forms of values.</summary>
    public static class Persistence
    {
        /// <summary>
        /// The items joined by ';' (the form the later shared configuration splits the stored
        /// IntegratedWebServer.Prefixes by); null stays null.
        /// </summary>
        public static string SerializeStringArray(string[] values) => values == null ? null : string.Join(";", values);

        /// <summary>The items of <see cref="SerializeStringArray"/>; empty text gives no items, null gives null.</summary>
        public static string[] DeserializeToStringArray(string value) => value == null ? null : value.Length == 0 ? new string[0] : value.Split(';');
    }
}
