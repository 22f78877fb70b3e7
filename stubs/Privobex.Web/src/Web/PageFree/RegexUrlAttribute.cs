// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Text.RegularExpressions;

namespace Privobex.Web.PageFree
{
    /// <summary>
    /// The URLs of a page given as a regular expression (after an optional fixed root); the expression's named groups
    /// are bound to the page's arguments of the same names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class RegexUrlAttribute : Attribute
    {
        public RegexUrlAttribute(string matchExpression)
            : this(string.Empty, matchExpression)
        {
        }

        public RegexUrlAttribute(string rootUrl, string matchExpression)
        {
            this.RootUrl = rootUrl ?? string.Empty;
            this.MatchExpression = matchExpression;
        }

        public string RootUrl { get; }
        public string MatchExpression { get; }

        /// <summary>The whole expression a path must match: the escaped root, then the match expression, anchored.</summary>
        public virtual string FullExpression
        {
            get
            {
                var root = Regex.Escape(this.RootUrl);
                if (!root.StartsWith("/") && root.Length > 0)
                    root = "/" + root;
                var expression = "^" + root + (this.MatchExpression ?? string.Empty);
                return expression.EndsWith("$") ? expression : expression + "$";
            }
        }
    }
}
