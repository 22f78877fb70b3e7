/*
 * Edits a free-text gadget through a form with an Allow HTML checkbox and a multi-line text box.
 * CreateChildControls builds both controls inside two form field groups. BindToForm copies a
 * gadget's AllowHtml and Text into them, and CreateFromForm reads them back into a new gadget.
 * Both public methods call EnsureChildControls first, so they work even if the controls have not
 * yet been built.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>
    /// Provides the ability to edit a <see cref="FreeTextGadget"/> extension in the UI.
    /// </summary>
    public sealed class FreeTextGadgetEditor : GadgetEditorBase
    {
        private CheckBox chkHtml;
        private TextBox txtText;

        /// <summary>
        /// Binds the Extension to the gadget editor.
        /// </summary>
        /// <param name="extension"></param>
        public override void BindToForm(GadgetBase extension)
        {
            // Builds the controls if needed, since the fields below stay null until
            // CreateChildControls runs.
            this.EnsureChildControls();

            // The cast throws InvalidCastException if any other gadget type is passed.
            var text = (FreeTextGadget)extension;
            this.chkHtml.Checked = text.AllowHtml;
            // A null Text shows as an empty box.
            this.txtText.Text = text.Text ?? string.Empty;
        }
        /// <summary>
        /// Creates a new instance of <see cref="FreeTextGadget"/> based on the form data.
        /// </summary>
        /// <returns>New instance of <see cref="FreeTextGadget"/>.</returns>
        public override GadgetBase CreateFromForm()
        {
            this.EnsureChildControls();

            // No trimming or encoding is applied here; the text is stored exactly as entered.
            return new FreeTextGadget()
            {
                AllowHtml = this.chkHtml.Checked,
                Text = this.txtText.Text
            };
        }

        protected override void CreateChildControls()
        {
            // Base controls are added first, so these groups follow them in the control tree.
            base.CreateChildControls();

            this.chkHtml = new CheckBox()
            {
                Text = "Allow HTML"
            };

            this.txtText = new TextBox()
            {
                Width = 300,
                TextMode = TextBoxMode.MultiLine,
                Rows = 5
            };

            this.Controls.Add(
                new FormFieldGroup(
                    "Formatting",
                    "Check this box to allow HTML tags in the gadget.",
                    false,
                    new StandardFormField(
                        string.Empty,
                        this.chkHtml
                    )
                ),
                new FormFieldGroup(
                    "Text",
                    "Provide the text to display in the gadget.",
                    true,
                    new StandardFormField(
                        "Text/HTML:",
                        this.txtText
                    )
                )
            );
        }
    }
}
