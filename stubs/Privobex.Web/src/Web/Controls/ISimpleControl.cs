// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A piece of HTML that writes itself without a page.</summary>
    public interface ISimpleControl
    {
        void WriteHtml(SlimHtmlTextWriter writer);
    }
}
