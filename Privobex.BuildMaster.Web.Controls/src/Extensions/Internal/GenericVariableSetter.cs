/*
 * Supplies the default variable setter: a single text box, limited to 1024 characters, whose text
 * is the variable's value.
 */
namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    using System;
    using System.Web.UI.WebControls;

    public sealed class GenericVariableSetter : VariableSetterBase
    {
        private TextBox txtValue;

        protected override void OnInit(EventArgs e)
        {
            // Building the text box during init means VariableValue can be read or set from then
            // on without a null txtValue.
            this.EnsureChildControls();

            base.OnInit(e);
        }

        protected override void CreateChildControls()
        {
            this.txtValue = new TextBox();
            this.txtValue.ID = "txtValue";
            this.txtValue.MaxLength = 1024;
            this.Controls.Add(this.txtValue);
        }

        public override string VariableValue
        {
            get { return this.txtValue.Text; }
            set { this.txtValue.Text = value; }
        }
    }
}
