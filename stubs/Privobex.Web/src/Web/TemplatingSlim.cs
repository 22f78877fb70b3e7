// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.IO;
using System.Text.RegularExpressions;

namespace Privobex.Web
{
    /// <summary>
    /// Fills a text template: each <c>{{Name}}</c> is replaced by the value given for Name, as given (callers
    /// encode what needs encoding); a name with no value is left as written.
    /// </summary>
    public static class TemplatingSlim
    {
        private static readonly Regex Placeholder = new Regex(@"\{\{\s*([A-Za-z0-9_]+)\s*\}\}", RegexOptions.Compiled);

        public static string Apply(string template, IDictionary<string, string> values)
        {
            if (template == null)
                throw new ArgumentNullException(nameof(template));
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            return Placeholder.Replace(template, m => values.TryGetValue(m.Groups[1].Value, out var value) ? value ?? string.Empty : m.Value);
        }

        /// <summary>Fills the template read (as UTF-8) from the stream.</summary>
        public static string Apply(Stream template, IDictionary<string, string> values)
        {
            if (template == null)
                throw new ArgumentNullException(nameof(template));
            using (var reader = new StreamReader(template, System.Text.Encoding.UTF8, true, 4096, true))
                return Apply(reader.ReadToEnd(), values);
        }
    }
}
