// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A block of page content (an editor's form): it writes the content given to it, in order, with no element of its own.</summary>
    public class SimplePageControl : SimpleVirtualCompositeControl
    {
        public SimplePageControl(params object[] content)
            : base(content)
        {
        }
    }
}
