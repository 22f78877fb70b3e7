/*
 * Wraps CustomValidator so it shows a warning icon with dynamic layout and takes its target
 * control from its own ID, using the text after the first underscore. The target is derived again
 * whenever ID is set and once more at PreRender, so a matching ID wins over a target assigned
 * later.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class StyledCustomValidator : CustomValidator
    {
        public StyledCustomValidator()
        {
            this.Display = ValidatorDisplay.Dynamic;
            this.Text = "<img src=\"/Resources/Images/Icons/warning.png\" />";
            this.PreRender += (s, e) => { EnsureControlToValidate(); };
        }

        private void EnsureControlToValidate()
        {
            // For example, ID "val_txtName" targets "txtName"; an ID without an underscore leaves
            // ControlToValidate as it was.
            if (!string.IsNullOrEmpty(this.ID) && this.ID.Contains("_"))
                this.ControlToValidate = this.ID.Substring(this.ID.IndexOf("_") + 1);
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

        protected override bool ControlPropertiesValid()
        {
            // A named target missing from the naming container throws here instead of returning
            // false.
            if (!string.IsNullOrEmpty(this.ControlToValidate) && this.NamingContainer.FindControl(this.ControlToValidate) == null)
                throw new InvalidOperationException(this.ControlToValidate + " not found.");

            return true;
        }

        public string FieldName { get; set; }
    }
}
