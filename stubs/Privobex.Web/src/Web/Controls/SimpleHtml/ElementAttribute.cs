// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>An attribute given among an element's content: it is set on the element instead of rendered.</summary>
    public class ElementAttribute
    {
        public ElementAttribute(string name, object value)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Value = value;
        }

        public string Name { get; }
        public object Value { get; }

        protected internal virtual void SetOnAccessor(IAttributeAccessor attributeSource)
        {
            attributeSource.SetAttribute(this.Name, this.Value?.ToString());
        }
    }
}
