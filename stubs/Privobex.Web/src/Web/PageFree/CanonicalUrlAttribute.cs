// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>The URL a page is served at (its path, without query string); its URLs are built from it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CanonicalUrlAttribute : Attribute
    {
        public CanonicalUrlAttribute(string path)
        {
            this.Url = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Url { get; }

        /// <summary>The older callers' name for <see cref="Url"/>.</summary>
        public string CanonicalUrl => this.Url;

        /// <summary>Whether the page answers the (application-relative) path.</summary>
        public virtual bool IsMatch(string path) => string.Equals(path?.TrimEnd('/'), this.Url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}
