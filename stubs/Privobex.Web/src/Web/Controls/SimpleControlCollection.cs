// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>The child controls of a <see cref="SimpleVirtualCompositeControl"/>.</summary>
    public class SimpleControlCollection : ControlCollection
    {
        public SimpleControlCollection(Control owner)
            : base(owner)
        {
        }
    }
}
