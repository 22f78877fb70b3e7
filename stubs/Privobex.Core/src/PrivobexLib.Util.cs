// Replacement for the maker's core library: only the members this product calls.
using System.IO.Compression;
using Newtonsoft.Json;

namespace Privobex;

public static partial class PrivobexLib
{
    /// <summary>
    /// Older spellings of helpers, reached as <c>PrivobexLib.Util.X</c>, or by a file's
    /// <c>using static Privobex.PrivobexLib.Util;</c> (it holds no type named like a System one,
    /// so that import is safe beside <c>using System;</c>).
    /// </summary>
    public static class Util
    {
        public static SwitchBuilder<TKey, TResult> Switch<TKey, TResult>(TKey value) => AH.Switch<TKey, TResult>(value);

        public static SwitchBuilder<TKey, TResult> Switch<TKey, TResult>(TKey value, IEqualityComparer<TKey> comparer) => AH.Switch<TKey, TResult>(value, comparer);

        public static string CoalesceStr(params object[] args) => AH.CoalesceStr(args);

        public static class Int
        {
            /// <summary>The text as an int; null when it is null, blank or not a whole number.</summary>
            public static int? ParseN(string value) => AH.ParseInt(value?.Trim());

            /// <summary>The text as an int; 0 when it is not one.</summary>
            public static int ParseZ(string value) => ParseN(value) ?? 0;
        }

        public static class FieldEqualityComparer
        {
            /// <summary>The items with distinct keys, in order; of items with the same key the first is kept.</summary>
            public static IEnumerable<T> Distinct<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector)
            {
                if (source == null)
                    throw new ArgumentNullException(nameof(source));
                if (keySelector == null)
                    throw new ArgumentNullException(nameof(keySelector));
                var seen = new HashSet<TKey>();
                foreach (var item in source)
                {
                    if (seen.Add(keySelector(item)))
                        yield return item;
                }
            }
        }

        public static class Zip
        {
            /// <summary>Extracts the entries the filter accepts (all when it is null), overwriting files.</summary>
            public static void Extract(string zipFileName, string targetDirectory, Func<ZipArchiveEntry, bool> filter = null)
            {
                using var zip = ZipFile.OpenRead(zipFileName);
                AH.ExtractZip(zip, targetDirectory, IO.FileCreationOptions.OverwriteReadOnly, filter);
            }
        }

        /// <summary>JSON for scripts written into pages.</summary>
        public static class JavaScript
        {
            private static readonly JsonSerializerSettings Settings = new() { StringEscapeHandling = StringEscapeHandling.EscapeHtml };

            public static string ToJson(object value) => JsonConvert.SerializeObject(value, Formatting.None, Settings);

            public static void WriteJson(TextWriter writer, object value)
            {
                using var jsonWriter = new JsonTextWriter(writer) { CloseOutput = false, StringEscapeHandling = StringEscapeHandling.EscapeHtml };
                JsonSerializer.Create(Settings).Serialize(jsonWriter, value);
                jsonWriter.Flush();
            }

            /// <summary>
            /// A string escaped for the inside of a JavaScript string literal (the callers write the
            /// quotes): one in single quotes when <paramref name="singleQuoted"/> is set, else in double quotes.
            /// </summary>
            public static string JsonEncode(string value, bool singleQuoted = false)
            {
                var json = JsonConvert.ToString(value ?? string.Empty, singleQuoted ? '\'' : '"', StringEscapeHandling.EscapeHtml);
                return json.Substring(1, json.Length - 2);
            }

            /// <summary>Raw script text that <see cref="ToJson"/> writes as it is, not as a string.</summary>
            public static JavaScriptLiteral Literal(string script) => new(script);
        }
    }
}
