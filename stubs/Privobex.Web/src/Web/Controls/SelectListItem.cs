// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections.Specialized;

namespace Privobex.Web.Controls
{
    /// <summary>An option of a <see cref="SelectList"/>; with no value given, the text is the value.</summary>
    public class SelectListItem
    {
        public SelectListItem(string text)
            : this(text, text)
        {
        }

        public SelectListItem(string text, string value, bool selected = false, string group = null)
        {
            this.Text = text;
            this.Value = value;
            this.Selected = selected;
            this.Group = group;
        }

        /// <summary>An option shown under the environment group's label.</summary>
        public SelectListItem(string text, string value, string environmentGroup)
            : this(text, value, false, environmentGroup)
        {
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        /// <summary>The label of the &lt;optgroup&gt; the item appears in, or null.</summary>
        public string Group { get; set; }
        public string ID { get; set; }
        public NameValueCollection Attributes { get; } = new NameValueCollection();
    }
}
