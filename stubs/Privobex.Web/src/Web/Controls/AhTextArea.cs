// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A &lt;textarea&gt; that posts and validates its text as <see cref="SimpleInput"/> does.</summary>
    public class AhTextArea : SimpleInput
    {
        public AhTextArea()
            : base("textarea")
        {
        }

        public string Placeholder
        {
            get => this.DefaultText;
            set => this.DefaultText = value;
        }

        public int Rows { get; set; }

        protected override void SetInputAttributes()
        {
            base.SetInputAttributes();
            this.Attributes["type"] = null;
            this.Attributes["value"] = null;
            this.Attributes["pattern"] = null;
            this.Attributes["rows"] = this.Rows > 0 ? this.Rows.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            writer.CloseStartTag();
            writer.WriteEncodedText(this.Value ?? string.Empty);
            base.WriteInnerHtml(writer);
        }
    }
}
