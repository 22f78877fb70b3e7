// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.FormFields
{
    /// <summary>The description column of a <see cref="StyledTwoColumnFormFieldSet"/>: a heading and a text.</summary>
    public class FormFieldSetDescription : Div
    {
        public string Heading { get; set; }
        public string Text { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            this.Classes.Add("form-field-set-description");
            if (this.Heading != null)
                this.Controls.Add(new H3(this.Heading));
            if (this.Text != null)
                this.Controls.Add(new P(this.Text));
        }
    }
}
