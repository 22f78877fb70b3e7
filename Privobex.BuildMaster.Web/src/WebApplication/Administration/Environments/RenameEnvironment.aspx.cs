/*
 * Builds a pop-up that renames one environment. The current row is read to prefill a required text
 * box. A server-side validator rejects any name already used by an environment. The rename button
 * writes the new name only when the page validates, then closes the window, and a small script
 * focuses the text box once the page loads.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Code;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("environments")]
    internal class RenameEnvironment : LegacyPopUpPageBase
    {
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuildMasterTasks.DeleteEnvironments }; }
        }

        protected override int EnvironmentId
        {
            get { return this.parseQueryStringId("environmentId", true); }
        }

        protected override void CreateChildControls()
        {
            var environment = StoredProcs
                .Environments_GetEnvironment(EnvironmentId)
                .ExecuteDataRow();

            // A missing row ends the page with an ArgumentException that names the query string
            // key.
            if (environment == null)
                throw new ArgumentException("environmentId");

            this.Title = "Rename " + environment["Environment_Name"].ToString() + " Environment";

            var txtEnvironmentName = new ValidatingTextBox
            {
                Required = true,
                Text = environment["Environment_Name"].ToString()
            };
            // Runs during page validation, which happens before the click handler below checks
            // Page.IsValid.
            txtEnvironmentName.ServerValidate += delegate(object s, ServerValidateEventArgs e)
            {
                // Names are compared case-insensitively against every environment returned, so
                // "qa" clashes with an existing "QA". The environment being renamed is in that
                // list too, so submitting its unchanged name, even with different casing, also
                // counts as invalid.
                e.IsValid = DB
                .Environments_GetEnvironmentsAndServers((YNIndicator)YN.Yes, (YNIndicator)YN.Yes)
                .Environments_Extended
                .Where(env => string.Equals(env.Environment_Name, txtEnvironmentName.Text, StringComparison.OrdinalIgnoreCase))
                .Count() == 0;
            };

            var btnRename = new Button
            {
                Text = "Rename Environment",
                CssClass = "button"
            };
            btnRename.Click += delegate(object s, EventArgs e)
            {
                // Stops here when either the required check or the duplicate-name check failed, so
                // the page is redrawn with the validation messages and nothing is written.
                if (!this.Page.IsValid)
                    return;

                // The new name is sent together with this environment's id as the named
                // Environment_Id argument; no other fields are passed.
                StoredProcs
                .Environments_CreateOrUpdateEnvironment(txtEnvironmentName.Text, Environment_Id: this.EnvironmentId)
                .ExecuteNonQuery();

                this.CloseWindow(true);
            };

            // ClientID is read when the script is written, so the selector matches the id the text
            // box actually renders with.
            this.AdditionalHeadContent.Add
            (
                new RenderJQueryDocReadyDelegator(w => w.WriteLine("$('#{0}').focus();", txtEnvironmentName.ClientID))
            );

            this.MainContent.Add
            (
                new FormFieldGroup
                (
                    "Environment Name",
                    "The Environment Name is used to identify one environment from another, and is generally one of Integration, Development, QA, UAT, Production, etc.",
                    true,
                    new StandardFormField
                    (
                        "Environment Name",
                        txtEnvironmentName
                    )
                ),
                new ActionButtonContainer(btnRename, new CloseModalButtonLink())
            );
        }
    }
}
