using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>One field of a <see cref="FormFieldGroup"/>: its label (none when empty) and its controls.</summary>
    public class StandardFormField : Div
    {
        public StandardFormField(string label, params Control[] controls)
            : base(string.IsNullOrEmpty(label) ? null : new Div(label) { Class = "label" }, new Div(controls) { Class = "controls" })
        {
            this.Classes.Add("standardFormField");
        }
    }
}
