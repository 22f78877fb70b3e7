/*
 * Extends a text box so that OnInit adds styled validator child controls based on its settings
 * (required, data type, regular expression, a ServerValidate handler), so those settings must be
 * in place before initialization. Integer and double types also get a keypress script that blocks
 * non-numeric keys, and the validators are rendered right after the input.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace Privobex.BuildMaster.Web.Controls.Legacy
{
    public class ValidatingTextBox
        : TextBox
    {
        private string _ValidationExpression;
        private ValidationDataType _Type;
        private bool onInited;

        public ValidatingTextBox() : base()
        {
            // Seeds ViewState so that the Required getter's bool cast never meets a missing entry.
            this.Required = false;
        }

        public bool Required
        {
            get { return (bool)this.ViewState["Required"]; }
            set 
            {
                this.ValidateNotInited(); 
                this.ViewState["Required"] = value;
            }
        }
        public string ValidationExpression
        {
            get { return _ValidationExpression; }
            set { _ValidationExpression = value; }
        }
        public ValidationDataType Type
        {
            get { return _Type; }
            set 
            { 
                this.ValidateNotInited();
                _Type = value; 
            }
        }

        public event ServerValidateEventHandler ServerValidate;

        /// <summary>
        /// Relays the inner custom validator's server check to whoever subscribed to
        /// ServerValidate, so the IsValid value that handler sets on args decides the result.
        /// </summary>
        private void vcst_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (this.ServerValidate != null)
                this.ServerValidate(source, args);
        }

        private void ValidateNotInited()
        {
            if (this.onInited)
                throw new InvalidOperationException("Control has been initialized.");
        }
        protected override void OnInit(EventArgs e)
        {
            // Every validator ID is built from this ID, so it must exist first; for example, an ID
            // of qty gives vreq_qty and vcmp_qty.
            EnsureID();

            this.onInited = false;

            if (this.Required)
            {
                var vreq = new StyledRequiredFieldValidator();
                vreq.ID = "vreq_" + ID;
                Controls.Add(vreq);
            }
            // Type defaults to String, so no compare validator is added unless another type was
            // set; DataTypeCheck only tests that the text parses as that type.
            if (this.Type != ValidationDataType.String)
            {
                var vcmp = new StyledCompareValidator();
                vcmp.Type = Type;
                vcmp.Operator = ValidationCompareOperator.DataTypeCheck;
                vcmp.ID = "vcmp_" + ID;
                Controls.Add(vcmp);
            }
            if (!string.IsNullOrEmpty(this.ValidationExpression))
            {
                var vrgx = new StyledRegularExpressionValidator();
                vrgx.ValidationExpression = this.ValidationExpression;
                vrgx.ID = "vrgx_" + ID;
                Controls.Add(vrgx);
            }
            // Only handlers attached before OnInit cause a custom validator to be created.
            if (this.ServerValidate != null)
            {
                var vcst = new StyledCustomValidator();
                vcst.ServerValidate += new ServerValidateEventHandler(vcst_ServerValidate);
                vcst.ID = "vcst_" + ID;
                Controls.Add(vcst);
            }

            base.OnInit(e);
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (this.Type == ValidationDataType.Integer || this.Type == ValidationDataType.Double)
            {
                // Allows key codes up to 31 (control keys) and the digits 48 to 57; Double also
                // allows 46, the period. Any existing onkeypress script is kept ahead of this one.
                string s = this.Attributes["onkeypress"] +
                    "var c = event.which || event.keyCode; return " +
                    (this.Type == ValidationDataType.Integer ? "c <= 31 || (c >= 48 && c <= 57)" : "c <= 31 || c == 46 || (c >= 48 && c <= 57)") +
                    ";";

                this.Attributes["onkeypress"] = s;
            }

            base.AddAttributesToRender(writer);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();
            base.Render(writer);
            this.RenderChildren(writer);
        }
    }
}
