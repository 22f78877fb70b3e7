// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Text;
using System.Web;
using Privobex.Web.PageFree;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Binds the [QueryStringArgument] properties of a handler from the request, and builds a handler's URL (its
    /// canonical URL with the arguments given as query string).
    /// </summary>
    public static class HttpArgumentProvider
    {
        private static readonly Dictionary<Type, KeyValuePair<PropertyInfo, QueryStringArgumentAttribute>[]> cache = new Dictionary<Type, KeyValuePair<PropertyInfo, QueryStringArgumentAttribute>[]>();

        private static KeyValuePair<PropertyInfo, QueryStringArgumentAttribute>[] GetArguments(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var args))
                {
                    var list = new List<KeyValuePair<PropertyInfo, QueryStringArgumentAttribute>>();
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var attr = p.GetCustomAttribute<QueryStringArgumentAttribute>(true);
                            if (attr != null && !list.Any(a => a.Key.Name == p.Name))
                                list.Add(new KeyValuePair<PropertyInfo, QueryStringArgumentAttribute>(p, attr));
                        }
                    }
                    cache[type] = args = list.ToArray();
                }
                return args;
            }
        }

        private static readonly object RouteValuesKey = new object();

        /// <summary>Argument values taken from the request's path (a page's [RegexUrl] groups), bound before the query string's.</summary>
        public static IDictionary<string, string> GetRouteValues(HttpContext context, bool create = false)
        {
            if (context == null)
                return null;
            var values = context.Items[RouteValuesKey] as IDictionary<string, string>;
            if (values == null && create)
                context.Items[RouteValuesKey] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return values;
        }

        private static string GetName(KeyValuePair<PropertyInfo, QueryStringArgumentAttribute> a) => a.Value.Name ?? a.Key.Name;

        /// <summary>
        /// Sets each [QueryStringArgument] property of the handler from the query string (else the posted form);
        /// a required argument that is missing, or a value that does not convert, fails with HTTP 400.
        /// </summary>
        public static void InitializeArguments(object handler, HttpContext context)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            if (context == null)
                return;
            var request = context.Request;
            var routeValues = GetRouteValues(context);
            foreach (var arg in GetArguments(handler.GetType()))
            {
                var name = GetName(arg);
                string raw = null;
                if (routeValues == null || !routeValues.TryGetValue(name, out raw))
                    raw = request.QueryString[name];
                if (raw == null && request.HttpMethod == "POST")
                    raw = request.Form[name];
                if (string.IsNullOrEmpty(raw))
                {
                    if (!arg.Value.IsOptional)
                        throw new HttpException(400, "Missing required argument: " + name);
                    continue;
                }
                object value;
                try
                {
                    value = arg.Value.ReadValue(arg.Key.PropertyType, raw);
                }
                catch (Exception ex) when (!(ex is HttpException))
                {
                    throw new HttpException(400, "Invalid value for argument " + name + ": " + ex.Message, ex);
                }
                var setter = arg.Key.GetSetMethod(true);
                if (setter != null)
                    setter.Invoke(handler, new[] { value });
            }
        }

        public static string BuildUrl<THandler>(params KeyValuePair<string, object>[] args) => BuildUrl(typeof(THandler), args);

        public static string BuildUrl(Type handlerType, params KeyValuePair<string, object>[] args)
        {
            if (handlerType == null)
                throw new ArgumentNullException(nameof(handlerType));
            // A page routed by a regular expression (an application page's URL) gives its root, which
            // its callers put after their own prefix (/applications/{id}).
            var url = handlerType.GetCustomAttribute<CanonicalUrlAttribute>(true)?.Url ?? handlerType.GetCustomAttribute<RegexUrlAttribute>(true)?.RootUrl;
            if (url == null)
                throw new InvalidOperationException(handlerType.FullName + " has no canonical URL.");
            return url + BuildQueryString(handlerType, args);
        }

        /// <summary>The query string ("?a=1&amp;b=2", or empty) of the arguments that have a value.</summary>
        public static string BuildQueryString(Type handlerType, IEnumerable<KeyValuePair<string, object>> args)
        {
            var known = handlerType == null ? new KeyValuePair<PropertyInfo, QueryStringArgumentAttribute>[0] : GetArguments(handlerType);
            var sb = new StringBuilder();
            foreach (var arg in args ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                if (arg.Value == null)
                    continue;
                var match = known.FirstOrDefault(k => string.Equals(GetName(k), arg.Key, StringComparison.OrdinalIgnoreCase));
                var attribute = match.Value ?? new QueryStringArgumentAttribute();
                var text = attribute.WriteValue(arg.Value);
                if (text == null)
                    continue;
                sb.Append(sb.Length == 0 ? '?' : '&');
                sb.Append(HttpUtility.UrlEncode(match.Key != null ? GetName(match) : arg.Key));
                sb.Append('=');
                sb.Append(HttpUtility.UrlEncode(text));
            }
            return sb.ToString();
        }
    }
}
