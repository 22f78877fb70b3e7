/*
 * A text box for a time of day that becomes a wijinputdate widget in the browser. The current
 * culture's short time pattern sets both the widget's format and the text the server reads and
 * writes. Child controls carry the widget setup script and the initial value script, and they are
 * rendered after the input.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.BuildMaster.Web.Controls.ClientScripting;

using System;
namespace Privobex.BuildMaster.Web.Controls
{
    public class TimePicker : TextBox
    {
        public TimePicker()
            : base()
        {
        }

        public TimeSpan TimeFromMidnight
        {
            get
            {
                // Empty or unparseable text yields TimeSpan.Zero rather than an error.
                DateTime time;
                if (DateTime.TryParse(this.Text, out time))
                    return time.TimeOfDay;
                else
                    return TimeSpan.Zero;
            }
            set
            {
                // Only hours and minutes are kept, so 1.02:30:45 becomes 02:30 in short-time form;
                // a negative span throws from the DateTime constructor.
                this.Text = new DateTime(2000, 1, 1, value.Hours, value.Minutes, 0).ToShortTimeString();
            }
        }

        protected override void CreateChildControls()
        {
            this.EnsureID();

            base.CreateChildControls();

            this.Controls.Add(
                new JQueryMethodWithArgs()
                {
                    Target = this,
                    JQueryMethod = "wijinputdate",
                    MethodArgs = new 
                    { 
                        dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern,
                        culture = System.Globalization.CultureInfo.CurrentCulture.Name,
                        initialized = Privobex.BuildMaster.Util.JavaScript.Literal("function() { $(this).width(140).closest('.wijmo-wijinput').width(140); }")
                    }
                }
            );

            // The val call is added after the widget setup so the existing text is applied to the
            // initialized widget.
            if (!string.IsNullOrEmpty(this.Text))
            {
                this.Controls.Add(
                    new JQueryMethodWithArgs()
                    {
                        Target = this,
                        JQueryMethod = "val",
                        MethodArgs = this.Text
                    }
                );
            }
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
