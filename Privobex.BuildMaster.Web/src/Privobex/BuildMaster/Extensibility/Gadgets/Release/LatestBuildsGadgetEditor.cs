/*
 * Edits a latest-builds gadget through a required integer box for the number of builds, which
 * starts at 5, and a drop-down for the build status. A server-side check rejects text that doesn't
 * parse and negative numbers. BindToForm and CreateFromForm move BuildsCount and BuildStatus
 * between the gadget and these controls, with an empty string standing for Any Status.
 */
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web.Controls;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    /// <summary>
    /// Provides the ability to edit and create a LatestBuildsGadget instance
    /// </summary>
    public sealed class LatestBuildsGadgetEditor : GadgetEditorBase
    {
        private ValidatingTextBox txtBuildsCount;
        private DropDownList ddlBuildStatus;

        protected override void CreateChildControls()
        {
            this.txtBuildsCount = new ValidatingTextBox
            {
                Required = true,
                Text = "5",
                Type = ValidationDataType.Integer
            };
            // Adds a server check on top of the Integer type check so negative counts are refused.
            this.txtBuildsCount.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.txtBuildsCount_ServerValidate);

            // Each status item uses the same string as text and value, so SelectedValue is the
            // status itself; the first item's empty value is the Any Status choice.
            this.ddlBuildStatus = new DropDownList()
            {
                Items = { new ListItem("Any Status", ""), new ListItem(BuildStatus.Active), new ListItem(BuildStatus.Deployed), new ListItem(BuildStatus.Rejected) }
            };
                
            this.Controls.Add(
                new FormFieldGroup(
                    "Number of Builds",
                    "Specify the number of recent builds to display in the gadget.",
                    false,
                    new StandardFormField
                        (
                            "Number of Builds:",
                            this.txtBuildsCount
                        )
                ),
                new FormFieldGroup(
                    "Build Status",
                    "Specify the status of the builds to display in the gadget.",
                    false,
                    new StandardFormField
                        (
                            "Build Status:",
                            this.ddlBuildStatus
                        )
                )
            );
        }

        private void txtBuildsCount_ServerValidate(object source, ServerValidateEventArgs args)
        {
            int? value = Util.Int.ParseN(args.Value);
            if (!value.HasValue)
                args.IsValid = false;
            // A null value compares false here, so only the HasValue check catches unparsable
            // text; for example "abc" and "-3" fail while "0" and "12" pass.
            if (value < 0)
                args.IsValid = false;
        }

        /// <summary>
        /// Binds the Extension to the gadget editor.
        /// </summary>
        /// <param name="extension"></param>
        public override void BindToForm(GadgetBase extension)
        {
            var gadget = (LatestBuildsGadget)extension;
            this.txtBuildsCount.Text = gadget.BuildsCount.ToString();
            // A null status maps to the empty value so the Any Status item is selected.
            this.ddlBuildStatus.SelectedValue = gadget.BuildStatus ?? "";
        }

        /// <summary>
        /// Creates a new instance of <see cref="LatestBuildsGadget"/> based on the form data.
        /// </summary>
        /// <returns>New <see cref="LatestBuildsGadget"/> instance</returns>
        public override GadgetBase CreateFromForm()
        {
            // int.Parse throws on non-integer text, so this relies on validation having passed
            // first; choosing Any Status stores an empty string, never null.
            return new LatestBuildsGadget
            {
                BuildsCount = int.Parse(this.txtBuildsCount.Text),
                BuildStatus = this.ddlBuildStatus.SelectedValue
            };
        }
    }
}
