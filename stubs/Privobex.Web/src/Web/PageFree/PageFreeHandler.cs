// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;

namespace Privobex.Web.PageFree
{
    /// <summary>
    /// Routes requests to the page classes of an assembly by their URL attributes: [CanonicalUrl] (the path), then
    /// [RegexUrl] (named groups bound to the page's arguments), then [AlternateUrl] (a redirect to the canonical URL,
    /// or the page itself for <see cref="RedirectType.Alternate"/>). A new page object answers each request.
    /// </summary>
    public class PageFreeHandler : Handler
    {
        private readonly Dictionary<string, Type> canonical = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private readonly List<KeyValuePair<Regex, Type>> regexes = new List<KeyValuePair<Regex, Type>>();
        private readonly Dictionary<string, KeyValuePair<Type, AlternateUrlAttribute>> alternates = new Dictionary<string, KeyValuePair<Type, AlternateUrlAttribute>>(StringComparer.OrdinalIgnoreCase);

        public PageFreeHandler(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types.Where(t => !t.IsAbstract && typeof(IHttpHandler).IsAssignableFrom(t)))
            {
                var url = type.GetCustomAttribute<CanonicalUrlAttribute>(false);
                if (url != null && !this.canonical.ContainsKey(Normalize(url.Url)))
                    this.canonical[Normalize(url.Url)] = type;
                var regex = type.GetCustomAttribute<RegexUrlAttribute>(true);
                if (regex != null)
                    this.regexes.Add(new KeyValuePair<Regex, Type>(new Regex(regex.FullExpression, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), type));
                foreach (var alternate in type.GetCustomAttributes<AlternateUrlAttribute>(false))
                {
                    if (!this.alternates.ContainsKey(Normalize(alternate.Url)))
                        this.alternates[Normalize(alternate.Url)] = new KeyValuePair<Type, AlternateUrlAttribute>(type, alternate);
                }
            }
        }

        private static string Normalize(string url)
        {
            url = (url ?? string.Empty).Trim();
            if (!url.StartsWith("/"))
                url = "/" + url;
            return url.Length > 1 ? url.TrimEnd('/') : url;
        }

        /// <summary>The page class that answers a path, or null.</summary>
        public Type GetPageType(string path)
        {
            if (this.canonical.TryGetValue(Normalize(path), out var type))
                return type;
            return this.regexes.FirstOrDefault(r => r.Key.IsMatch(path ?? string.Empty)).Value;
        }

        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            var path = Normalize(args.Url);
            if (this.canonical.TryGetValue(path, out var type))
                return this.CreateHandler(type, args);

            foreach (var entry in this.regexes)
            {
                var match = entry.Key.Match(args.Url ?? string.Empty);
                if (!match.Success)
                    continue;
                var values = HttpArgumentProvider.GetRouteValues(args.Context, create: true);
                foreach (var name in entry.Key.GetGroupNames().Where(n => !int.TryParse(n, out _) && match.Groups[n].Success))
                    values[name] = match.Groups[name].Value;
                return this.CreateHandler(entry.Value, args);
            }

            if (this.alternates.TryGetValue(path, out var alternate))
            {
                if (alternate.Value.RedirectType == RedirectType.Alternate)
                    return this.CreateHandler(alternate.Key, args);
                var target = alternate.Key.GetCustomAttribute<CanonicalUrlAttribute>(false)?.Url;
                if (target == null)
                    return null;
                return new RedirectHandler(target, (int)alternate.Value.RedirectType, alternate.Value.CopyQueryString, usesAppRoot: false).GetHttpHandler(args);
            }
            return null;
        }

        /// <summary>Creates the page object for a request.</summary>
        protected virtual IHttpHandler CreateHandler(Type pageType, GetHandlerParams args)
            => (IHttpHandler)Activator.CreateInstance(pageType, nonPublic: true);

    }
}
