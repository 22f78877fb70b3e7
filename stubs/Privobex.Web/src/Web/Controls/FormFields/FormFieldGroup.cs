// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.FormFields
{
    /// <summary>A group of form field sets.</summary>
    public class FormFieldGroup : Div
    {
        public FormFieldGroup()
        {
            this.FormFieldSets = new ControlCollection<StyledTwoColumnFormFieldSet>(this);
            this.Classes.Add("form-field-group");
        }

        public ControlCollection<StyledTwoColumnFormFieldSet> FormFieldSets { get; }
    }
}
