/*
 * An integer text box with bounds. A child JQueryMethodWithArgs emits a wijinputnumber call with
 * zero decimal places, the min and max bounds, and a spinner, and pre-render registers that
 * plugin's script. Value reads and writes Text, so the number is stored only as the box's text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.BuildMaster.Web.Controls.ClientScripting;
using static Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class NumericTextBox : TextBox
	{
        public NumericTextBox()
        {
            this.MinValue = 0;
            this.MaxValue = 1000;
        }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int? Value
        {
            get
            {
                return Int.ParseN(this.Text);
            }
            set
            {
                // Setting null leaves Text empty, because a null int? formats as an empty string.
                this.Text = value.ToString();
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // The bounds are copied into the arguments when the child controls are created.
            // MinValue or MaxValue set after that point do not reach the script.
            this.Controls.Add(
              new JQueryMethodWithArgs
              {
                  Target = this,
                  JQueryMethod = "wijinputnumber",
                  MethodArgs = new { decimalPlaces = 0, minValue = this.MinValue, maxValue = this.MaxValue, showSpinner = true }
              }
            );
        }

        protected override void OnPreRender(EventArgs e)
        {
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripts.wijmo_wijinputnumber);
        	base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
		{
            this.EnsureID();
			this.EnsureChildControls();
			base.Render(writer);
			// The child script is written right after the input element.
			this.RenderChildren(writer);
        }
	}
}
