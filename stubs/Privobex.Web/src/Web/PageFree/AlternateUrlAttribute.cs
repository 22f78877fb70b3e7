// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>Another URL of a page, redirecting to the canonical one (by default permanently).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AlternateUrlAttribute : Attribute
    {
        public AlternateUrlAttribute(string url)
        {
            this.Url = url ?? throw new ArgumentNullException(nameof(url));
        }

        public string Url { get; }
        public RedirectType RedirectType { get; set; } = RedirectType.Permanent;
        /// <summary>Whether the redirect keeps the request's query string (the canonical URL gets the same arguments).</summary>
        public bool CopyQueryString { get; set; }
    }
}
