/*
 * Edits an issue summary gadget through a single checkbox that sets whether issue descriptions are
 * shown. CreateChildControls builds the checkbox checked, so a new gadget includes descriptions
 * unless the user clears it. BindToForm and CreateFromForm copy IncludeDescriptions between the
 * gadget and that checkbox.
 */
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    /// <summary>
    /// Provides the ability to edit and create an IssueSummaryGadget
    /// </summary>
    public sealed class IssueSummaryGadgetEditor : GadgetEditorBase
    {
        private CheckBox chkIncludeIssueDescriptions;

        protected override void CreateChildControls()
        {
            // Stays checked until BindToForm overwrites it with a stored gadget's setting.
            this.chkIncludeIssueDescriptions = new CheckBox() { Checked = true, Text = "Include Issue Descriptions" };
            
            this.Controls.Add
            (
                new FormFieldGroup
                (
                    "Include Issue Descriptions",
                    "Specify whether this gadget should display issue descriptions along with the issue title.",
                    true,
                    new StandardFormField
                    (
                        "",
                        this.chkIncludeIssueDescriptions
                    )
                )
            );
        }

        /// <summary>
        /// Binds the Extension to the gadget editor.
        /// </summary>
        /// <param name="extension"></param>
        public override void BindToForm(GadgetBase extension)
        {
            // Uses the checkbox directly, so CreateChildControls must already have run; the cast
            // throws for any other gadget type.
            var gadget = (IssueSummaryGadget)extension;
            this.chkIncludeIssueDescriptions.Checked = gadget.IncludeDescriptions;
        }

        /// <summary>
        /// Creates a new instance of <see cref="IssueSummaryGadget"/> based on the form data.
        /// </summary>
        /// <returns>New instance of <see cref="IssueSummaryGadget"/></returns>
        public override GadgetBase CreateFromForm()
        {
            // Only the checkbox state is carried over; every other property keeps the new gadget's
            // defaults.
            return new IssueSummaryGadget() 
            {
                IncludeDescriptions = this.chkIncludeIssueDescriptions.Checked
            };
        }
    }
}
