// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using Privobex.Web.HttpArgs;

namespace Privobex.Web.Controls
{
    /// <summary>URL helpers of pages.</summary>
    public static class PageBase
    {
        public static KeyValuePair<string, object> Arg(string name, object value) => new KeyValuePair<string, object>(name, value);

        /// <summary>The page's canonical URL with the arguments that have a value as query string.</summary>
        public static string BuildBaseUrl<TPage>(params KeyValuePair<string, object>[] args) => HttpArgumentProvider.BuildUrl<TPage>(args);

        /// <summary>The URL with the query-string parameter set to the value (added, or replacing the one there).</summary>
        public static string AddOrReplaceQueryStringParameter(string url, string name, object value)
        {
            url = url ?? string.Empty;
            int q = url.IndexOf('?');
            var path = q < 0 ? url : url.Substring(0, q);
            var query = HttpUtility.ParseQueryString(q < 0 ? string.Empty : url.Substring(q + 1));
            query[name] = value?.ToString();
            var text = query.ToString();
            return text.Length == 0 ? path : path + "?" + text;
        }
    }
}
