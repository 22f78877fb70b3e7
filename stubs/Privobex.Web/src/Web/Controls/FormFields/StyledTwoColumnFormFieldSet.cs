// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.FormFields
{
    /// <summary>A set of form fields with its description beside them (two columns).</summary>
    public class StyledTwoColumnFormFieldSet : Div
    {
        public StyledTwoColumnFormFieldSet()
        {
            this.FormFields = new ControlCollection<StyledFormField>(this);
            this.Classes.Add("styled-two-column-form-field-set");
        }

        public FormFieldSetDescription Description { get; set; }
        public ControlCollection<StyledFormField> FormFields { get; }

        protected override void Initialize()
        {
            base.Initialize();
            if (this.Description != null)
                this.Controls.AddAt(0, this.Description);
        }
    }
}
