using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// This control is for internal use by built-in Web Controls and layouts only.
    /// It is subject to change at any time; do not write your own code against it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class StyledRegularExpressionValidator : RegularExpressionValidator
    {
        public StyledRegularExpressionValidator()
        {
            this.Display = ValidatorDisplay.Dynamic;
            this.Text = "<img src=\"/Resources/Images/Icons/warning.png\" />";

            // Runs again just before rendering, so the target derived from the ID prefix overrides
            // any ControlToValidate assigned after the ID.
            this.PreRender += (s, e) => EnsureControlToValidate();
        }

        private void EnsureControlToValidate()
        {
            // For example, ID "vrgx_txtEmail" validates "txtEmail". IDs without the prefix leave
            // ControlToValidate as it was.
            if (!string.IsNullOrEmpty(this.ID) && this.ID.StartsWith("vrgx_"))
                this.ControlToValidate = this.ID.Substring("vrgx_".Length);
        }

        public override string ID
        {
            get { return base.ID; }
            set
            {
                base.ID = value;
                // Derives the target as soon as the ID is assigned, so it is set before PreRender.
                EnsureControlToValidate();
            }
        }

        public string FieldName { get; set; }
    }
}
