using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>One field of a <see cref="FormFieldGroup"/>: its label (none when empty) and its controls.</summary>
    public class StandardFormField : Div
    {
        public StandardFormField(string label, params Control[] controls)
            : base(new Div(controls) { Class = "controls" })
        {
            this.LabelText = label;
            this.Classes.Add("standardFormField");
        }

        /// <summary>The field's label, which a page may change before the field renders.</summary>
        public string LabelText { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            if (!string.IsNullOrEmpty(this.LabelText))
                this.Controls.AddAt(0, new Div(this.LabelText) { Class = "label" });
        }
    }
}
