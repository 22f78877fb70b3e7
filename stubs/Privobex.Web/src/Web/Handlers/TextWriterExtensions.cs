// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.IO;

namespace Privobex.Web.Handlers
{
    public static class TextWriterExtensions
    {
        /// <summary>Writes <paramref name="value"/> as JSON (HTML-safe, for scripts in pages and AJAX answers).</summary>
        public static void WriteJson(this TextWriter writer, object value) => PrivobexLib.Util.JavaScript.WriteJson(writer, value);
    }
}
