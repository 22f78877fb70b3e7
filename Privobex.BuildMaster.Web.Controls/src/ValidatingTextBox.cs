/*
 * Extends TextBox with validators created only when needed: Required, Type, ValidationExpression
 * and the ServerValidate event each build their validator once and add it as a child. On Load the
 * validators take IDs derived from the box's ID, Render writes them after the input, and an
 * Integer or Double Type adds a keystroke filter. A non-empty DefaultText loads the
 * inedobm_defaulter script and calls it on this box with that text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls.ClientScripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// A custom TextBox control that uses good, cool, and awesome extended validation controls.
    /// </summary>
    public class ValidatingTextBox : TextBox
    {

        /// <summary>
        /// Each validator stays null until its property or event is first set, so an unused check
        /// adds no control.
        /// </summary>
        private StyledRequiredFieldValidator vreq; // non-empty
        private StyledCompareValidator vcmp; // typing
        private StyledRegularExpressionValidator vrgx; // regex
        private StyledCustomValidator vcst; // custom validation function.

        public ValidatingTextBox()
        {
            // Waiting for Load means the box has its final ID, from EnsureID if none was given;
            // for example a box txtName gets vreq_txtName.
            this.Load += delegate( object s, EventArgs e )
            {
                this.EnsureID();
                if( vreq != null )
                    vreq.ID = "vreq_" + this.ID;
                if( vcmp != null )
                    vcmp.ID = "vcmp_" + this.ID;
                if( vrgx != null )
                    vrgx.ID = "vrgx_" + this.ID;
                if( vcst != null )
                    vcst.ID = "vcst_" + this.ID;
            };
        }

        protected override void OnPreRender( EventArgs e )
        {
            base.OnPreRender( e );

            if( !String.IsNullOrEmpty( this.DefaultText ) )
            {
                // Pages that host a client resource manager include the script through it; other
                // pages use the general include helper.
                if( Page is IClientResourceManagerHost )
                    ( (IClientResourceManagerHost)Page ).IncludeScript( ClientScripts.inedobm_defaulter );
                else
                    Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripts.inedobm_defaulter);
            }
        }

        #region Aspnet-Pager-like Properties

        /// <summary>
        /// Validation: to be "TRUE," the input string should not be empty.
        /// </summary>
        public bool Required
        {
            // False when Required was never set, since no validator exists then.
            get { return ( vreq != null && vreq.Enabled ); }
            set
            {
                // The validator starts disabled in Ensure_vreq, so setting false keeps it as a
                // disabled child.
                this.Ensure_vreq();
                vreq.Enabled = value;
            }
        }

        /// <summary>
        /// Text to display when the textbox is blank (empty).
        /// </summary>
        public string DefaultText
        {
            get;
            set;
        }

        /// <summary>
        /// Validation: the input must match this Regular Expression.
        /// </summary>
        public string ValidationExpression
        {
            get { return ( vrgx != null ) ? vrgx.ValidationExpression : string.Empty; }
            set
            {
                this.Ensure_vrgx();
                vrgx.ValidationExpression = value;
            }
        }

        /// <summary>
        /// Validation: to be "TRUE," the value type must be of given type.
        /// </summary>
        public ValidationDataType Type
        {
            // Without a compare validator the type reads as String, which AddAttributesToRender
            // treats as needing no key filter.
            get { return ( vcmp != null ) ? vcmp.Type : ValidationDataType.String; }
            set
            {
                this.Ensure_vcmp();
                vcmp.Type = value;
            }
        }

        /// <summary>
        /// Every add or remove goes through Ensure_vcst, which builds the validator only once, so
        /// all handlers attach to and detach from the same validator.
        /// </summary>
        public event ServerValidateEventHandler ServerValidate
        {
            add
            {
                this.Ensure_vcst();
                vcst.ServerValidate += value;
            }
            remove
            {
                this.Ensure_vcst();
                vcst.ServerValidate -= value;
            }

        }

        private void Ensure_vreq()
        {
            if( vreq != null )
                return;

            this.vreq = new StyledRequiredFieldValidator();
            this.vreq.Enabled = false;
            this.Controls.Add( this.vreq );
        }

        private void Ensure_vcmp()
        {
            if( vcmp != null )
                return;

            this.vcmp = new StyledCompareValidator();
            this.vcmp.Type = ValidationDataType.String;
            // DataTypeCheck only tests that the text converts to Type; a String type passes any
            // text.
            this.vcmp.Operator = ValidationCompareOperator.DataTypeCheck;
            this.Controls.Add( this.vcmp );
        }

        private void Ensure_vrgx()
        {
            if( vrgx != null )
                return;

            this.vrgx = new StyledRegularExpressionValidator();
            this.Controls.Add( this.vrgx );
        }

        private void Ensure_vcst()
        {
            if( vcst != null )
                return;

            this.vcst = new StyledCustomValidator();
            this.Controls.Add( this.vcst );
        }
        #endregion

        protected override void AddAttributesToRender( HtmlTextWriter writer )
        {
            // The filter is appended to any existing onkeypress script and lets through codes 31
            // and below and digits 48 to 57, plus 46 for a period when the type is Double; typing
            // "a" (97) returns false and the key is dropped.
            if( this.Type == ValidationDataType.Integer || this.Type == ValidationDataType.Double )
            {
                var keyPressScript =
                    this.Attributes[ "onkeypress" ] +
                    "var c = event.which || event.keyCode; return " +
                    ( ( this.Type == ValidationDataType.Integer ) ? "c <= 31 || (c >= 48 && c <= 57)" : "c <= 31 || c == 46 || (c >= 48 && c <= 57)" ) +
                    ";";

                this.Attributes[ "onkeypress" ] = keyPressScript;
            }

            base.AddAttributesToRender( writer );
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if( !String.IsNullOrEmpty( this.DefaultText ) )
            {
                this.EnsureID();
                // The call is queued for jQuery's document ready, with the text JavaScript-escaped
                // inside single quotes.
                this.Controls.Add( new RenderJQueryDocReadyDelegator( w => w.Write( "$('#" + ClientID + "').inedobm_defaulter('" + CUtil.JavaScript.Escape( this.DefaultText ) + "');" ) ) );
            }
        }

        protected override void Render( HtmlTextWriter writer )
        {
            // Browsers drop one newline right after the opening textarea tag, so a leading newline
            // is doubled for output; text "\nabc" is written as "\n\nabc" and shows as "\nabc".
            string retain_first_lf = null;

            // the newline problem.
            if( this.TextMode == TextBoxMode.MultiLine && Text.StartsWith( "\n" ) )
            {
                retain_first_lf = "\n";
                this.Text = retain_first_lf + this.Text;
            }
            else if( this.TextMode == TextBoxMode.MultiLine && Text.StartsWith( "\r\n" ) )
            {
                retain_first_lf = "\r\n";
                this.Text = retain_first_lf + this.Text;
            }

            base.Render( writer );
            // Children render after the input, so validator messages and the default-text script
            // follow the box in the markup.
            this.RenderChildren( writer );

            // Removing the added prefix leaves Text as it was for any code reading it after
            // rendering.
            if( retain_first_lf != null )
                this.Text = this.Text.Substring( retain_first_lf.Length );
        }
    }
}
