// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// One row of a form: &lt;div class="slim-form-field"&gt; with the label, then the field's controls and the help
    /// text (a string is encoded, a control rendered).
    /// </summary>
    public class SlimFormField : Div
    {
        private readonly object label;
        private readonly Div field;

        public SlimFormField(object label, params object[] content)
        {
            this.label = label;
            this.Classes.Add("slim-form-field");
            this.field = new Div(content) { Class = "field", IsIdRequired = false };
        }

        public SlimFormField(object label, System.Web.UI.Control control)
            : this(label, new object[] { control })
        {
        }
        public SlimFormField(object label, System.Web.UI.Control[] controls)
            : this(label, (object[])controls)
        {
        }

        public object HelpText { get; set; }
        public string Category { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            var labelElement = new Element("label") { Class = "label" };
            labelElement.Add(this.label);
            this.Controls.Add(labelElement);
            this.Controls.Add(this.field);
            if (this.HelpText != null)
                this.field.Add(new Div(this.HelpText) { Class = "help-text" });
            if (!string.IsNullOrEmpty(this.Category))
                this.Attributes["data-category"] = this.Category;
        }
    }
}
