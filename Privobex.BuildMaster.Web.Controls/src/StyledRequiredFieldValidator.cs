/*
 * Wraps RequiredFieldValidator with a warning icon and dynamic display, and sets its target
 * control from an ID prefixed with "vreq_". The target is derived again when ID is set and at
 * PreRender.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class StyledRequiredFieldValidator : RequiredFieldValidator
    {
        public StyledRequiredFieldValidator()
        {
            this.Display = ValidatorDisplay.Dynamic;
            this.Text = "<img src=\"/Resources/Images/Icons/warning.png\" />";
            this.PreRender += (s, e) => { EnsureControlToValidate(); };
        }

        private void EnsureControlToValidate()
        {
            // For example, "vreq_txtName" targets "txtName"; other IDs leave ControlToValidate
            // unchanged, and rerunning at PreRender overrides a target assigned after the ID.
            if (!string.IsNullOrEmpty(this.ID) && this.ID.StartsWith("vreq_"))
                this.ControlToValidate = this.ID.Substring("vreq_".Length);
        }

        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                base.ID = value;
                this.EnsureControlToValidate();
            }
        }

        public string FieldName { get; set; }
    }
}
