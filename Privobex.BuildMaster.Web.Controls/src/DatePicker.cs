/*
 * Provides a date text box that the wijmo wijinputdate widget turns into a date picker formatted
 * for the current culture. CreateChildControls builds an optional required validator and a
 * date-type validator, runs them at once on postback, then adds the jQuery call; Render makes sure
 * these children exist and writes them after the input.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    using System;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Privobex;
    using Privobex.BuildMaster.Web.Controls.ClientScripting;
    using Privobex.Web.ClientResources;

    /// <summary>
    /// Represents a DatePicker.
    /// </summary>
    public sealed class DatePicker : TextBox
    {
        public DatePicker()
        {
        }

        public bool Required { get; set; }

        /// <summary>
        /// The hint shown in the box while it is empty.
        /// </summary>
        public string DefaultText
        {
            get { return this.Attributes["placeholder"]; }
            set { this.Attributes["placeholder"] = value; }
        }

        public DateTime? Value
        {
            get
            {
                DateTime dateTime;
                // Parses with the current culture; empty or unparsable text, such as "abc", gives
                // null rather than throwing.
                return DateTime.TryParse(this.Text, out dateTime) ? dateTime : (DateTime?)null;
            }
            // Null clears the text; a value is written in the current culture's short date form,
            // matching the dateFormat handed to the widget.
            set { this.Text = value.HasValue ? value.Value.ToShortDateString() : null; }
        }

        protected override void CreateChildControls()
        {
            // The validator IDs and the widget target depend on this control's ID, so one is
            // assigned first if missing.
            this.EnsureID();

            if (this.Required)
            {
                var reqValidator = new StyledRequiredFieldValidator();
                reqValidator.ID = "vreq_" + this.ID;
                reqValidator.EnableClientScript = false; // client-side required validator doesn't work for these fields for now.
                this.Controls.Add(reqValidator);

                // Validating here on postback sets each validator's IsValid as soon as the
                // validator exists.
                if (this.Page.IsPostBack)
                    reqValidator.Validate();
            }

            var compareValidator = new StyledCompareValidator();
            compareValidator.Type = ValidationDataType.Date;
            // DataTypeCheck only tests that the text parses as a date, with no value to compare
            // against.
            compareValidator.Operator = ValidationCompareOperator.DataTypeCheck;
            compareValidator.ID = "vcmp_" + this.ID;
            compareValidator.EnableClientScript = false;
            this.Controls.Add(compareValidator);

            if (this.Page.IsPostBack)
                compareValidator.Validate();

            base.CreateChildControls();

            this.Controls.Add(
                new JQueryMethodWithArgs
                {
                    Target = this,
                    JQueryMethod = "wijinputdate",
                    MethodArgs = new
                    {
                        showTrigger = true,
                        culture = CultureInfo.CurrentCulture.Name,
                        dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                        initializing = Privobex.BuildMaster.Util.JavaScript.Literal("function() { $(this).width(140).closest('.wijmo-wijinput').width(140); }")
                    }
                }
            );
        }

        protected override void OnPreRender(EventArgs e)
        {
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripts.wijmo_wijinputdate);
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();

            base.Render(writer);
            this.RenderChildren(writer);
        }
    }
}
