// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web
{
    /// <summary>Helpers on System.Web request contexts.</summary>
    public static class HttpContextExtensions
    {
        /// <summary>True when the client accepts a gzip-encoded response (Accept-Encoding names gzip without q=0).</summary>
        public static bool CompressionSupported(this HttpContext context)
        {
            var header = context?.Request.Headers["Accept-Encoding"];
            if (string.IsNullOrEmpty(header))
                return false;
            foreach (var part in header.Split(','))
            {
                var fields = part.Split(';');
                if (!fields[0].Trim().Equals("gzip", StringComparison.OrdinalIgnoreCase))
                    continue;
                var refused = fields.Skip(1).Select(f => f.Replace(" ", string.Empty))
                    .Any(f => f.StartsWith("q=", StringComparison.OrdinalIgnoreCase) && double.TryParse(f.Substring(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var q) && q <= 0);
                return !refused;
            }
            return false;
        }
    }
}
