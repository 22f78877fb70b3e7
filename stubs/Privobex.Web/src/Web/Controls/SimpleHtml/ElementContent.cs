// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Web.UI;
using Privobex.Web.Controls;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>
    /// How content given to an element is added: strings as encoded text, controls as children, simple controls
    /// hosted, attributes set on the element, sequences flattened, other values as their text.
    /// </summary>
    internal static class ElementContent
    {
        public static void Add(Control owner, IAttributeAccessor attributes, object item)
        {
            switch (item)
            {
                case null:
                    return;
                case string s:
                    owner.Controls.Add(new EncodedText(s));
                    return;
                case ElementAttribute a:
                    if (attributes != null)
                        a.SetOnAccessor(attributes);
                    return;
                case Control c:
                    owner.Controls.Add(c);
                    return;
                case ISimpleControl sc:
                    owner.Controls.Add(new SimpleControlHost(sc));
                    return;
                case IEnumerable e:
                    foreach (var i in e)
                        Add(owner, attributes, i);
                    return;
                default:
                    owner.Controls.Add(new EncodedText(Convert.ToString(item, System.Globalization.CultureInfo.CurrentCulture)));
                    return;
            }
        }
    }
}
