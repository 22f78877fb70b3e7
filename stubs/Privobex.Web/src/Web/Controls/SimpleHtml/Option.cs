// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>An &lt;option&gt; of a <see cref="Select"/>; with no value given, the text is the value.</summary>
    public class Option
    {
        public Option()
        {
        }

        public Option(string text)
            : this(text, text)
        {
        }

        public Option(string text, string value)
        {
            this.InnerText = text;
            this.Value = value;
        }

        public Option(string text, string value, bool selected)
            : this(text, value)
        {
            this.Selected = selected;
        }

        public string InnerText { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>The label of the &lt;optgroup&gt; the option appears in, or null.</summary>
        public string OptGroup { get; set; }
        public bool Disabled { get; set; }

        internal void Write(SlimHtmlTextWriter writer, bool selected)
        {
            writer.WriteStartTag("option");
            writer.WriteAttribute("value", this.Value ?? this.InnerText ?? string.Empty);
            if (selected)
                writer.WriteAttribute("selected", "selected");
            if (this.Disabled)
                writer.WriteAttribute("disabled", "disabled");
            writer.WriteEncodedText(this.InnerText ?? string.Empty);
            writer.WriteEndTag();
        }
    }
}
