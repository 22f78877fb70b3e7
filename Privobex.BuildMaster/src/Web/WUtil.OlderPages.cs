using System;
using System.Linq;

namespace Privobex.BuildMaster.Web
{
    public static partial class WUtil
    {
        private const string OlderPagesNamespace = "Privobex.BuildMaster.Web.WebApplication.";

        /// <summary>
        /// The URL of a page of the older generation: its canonical URL when it has one, else the path its
        /// namespace and name give (Applications.Builds.Build: /Applications/Builds/Build.aspx); the
        /// arguments ("name=value") form the query string.
        /// </summary>
        public static string RoutedUrl<TPage>(params string[] args) => RoutedUrl(typeof(TPage), args);

        /// <summary>
        /// As <see cref="RoutedUrl{TPage}(string[])"/>, for a page of the application given.
        /// </summary>
        public static string RoutedUrl<TPage>(int applicationId, params string[] args) => RoutedUrl(typeof(TPage), new[] { "applicationId=" + applicationId }.Concat(args ?? new string[0]).ToArray());

        private static string RoutedUrl(Type pageType, string[] args)
        {
            // The canonical URL attribute belongs to the web library, which this assembly does not reference.
            var canonical = pageType.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "CanonicalUrlAttribute");
            var path = canonical?.GetType().GetProperty("Url")?.GetValue(canonical) as string;
            if (path == null)
            {
                var ns = pageType.Namespace ?? string.Empty;
                ns = ns.StartsWith(OlderPagesNamespace, StringComparison.Ordinal) ? ns.Substring(OlderPagesNamespace.Length) : string.Empty;
                path = "/" + (ns.Length > 0 ? ns.Replace('.', '/') + "/" : string.Empty) + pageType.Name + ".aspx";
            }

            var query = string.Join("&", (args ?? new string[0]).Where(a => !string.IsNullOrEmpty(a)));
            return query.Length > 0 ? path + "?" + query : path;
        }
    }
}
