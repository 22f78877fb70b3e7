// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.FormFields
{
    /// <summary>One field of a form field set: an optional label, then its controls.</summary>
    public class StyledFormField : Div
    {
        public string LabelText { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            this.Classes.Add("styled-form-field");
            if (!string.IsNullOrEmpty(this.LabelText))
                this.Controls.AddAt(0, new Element("label", this.LabelText));
        }
    }
}
