// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>One section of a page banner (breadcrumb, title, filter fields).</summary>
    public class BannerSection : Div
    {
        public BannerSection(params object[] content)
            : base(content)
        {
            this.Classes.Add("banner-section");
        }
    }
}
