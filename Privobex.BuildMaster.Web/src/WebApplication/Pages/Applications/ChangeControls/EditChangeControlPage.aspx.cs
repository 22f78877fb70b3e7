/*
 * Modal form that both creates and edits a change control for the current application.
 * CreateChildControls looks up the optional id. When no record matches, the page is in create
 * mode; a record from a different application is rejected. Each input is pre-filled from the
 * record when there is one. The save handler checks validity and works out whether the responsible
 * principal is a user or a group. It then writes all fields through one create-or-update call and
 * closes the modal.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.Annotations;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.UserDirectories;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls
{
    /// <summary>
    /// Requires EditChangeControls and opens as a modal of at least 650 by 500.
    /// </summary>
    [Privobex.Web.PageFree.ModalPage(MinimumWidth = 650, MinimumHeight = 500)]
    [ApplicationCanonicalUrl("/change-controls/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditChangeControls)]
    internal sealed class EditChangeControlPage : ApplicationPageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ChangeControlId { get; set; }

        public static string BuildUrl(int applicationId, int? changeControlId = null) => BuildBaseUrl<EditChangeControlPage>(applicationId, Arg(nameof(ChangeControlId), changeControlId));

        protected override void CreateChildControls()
        {
            // A null or unknown id yields no row, so cc is null; the title then reads "Create
            // Change Control" and every field starts empty.
            var data = DB.ChangeControls_GetChangeControl(this.ChangeControlId);
            var cc = data.ChangeControls_Extended.FirstOrDefault();
            this.Title = ((cc == null) ? "Create" : "Edit") + " Change Control";
            if (cc != null)
            {
                if (cc.Application_Id != this.ApplicationId)
                    throw new System.Security.SecurityException("Cannot edit change control in the context of this application.");
            }

            var ctlReleaseNumber = new ReleasePicker {ApplicationId = this.ApplicationId, SelectedReleaseNumber = cc?.Release_Number };
            var txtName = new ValidatingTextBox { Required = true, Text = cc?.ChangeControl_Name };
            var txtGroupName = new ValidatingTextBox { Required = true, Text = cc?.Group_Name };
            var txtDescription = new ValidatingTextBox { Required = true, TextMode = TextBoxMode.MultiLine, Rows = 10, Text = cc?.Description_Text };
            var txtPrincipal = new PrincipalPicker { SelectedPrincipal = cc?.Principal_Name, ID = "ctlPrincipal", Attributes = { ["name"] = "ctlPrincipal"} };
            // New change controls start active: a null cc falls back to YNIndicator.Yes before the
            // cast to bool.
            var chkActive = new CheckBox { Text = "Active", Checked = (bool)(cc?.Active_Indicator ?? YNIndicator.Yes) };
            // Pre-selects the record's current environments, copying only the id and name into
            // each Environments_Extended.
            var txtEnvironments = new MultipleEnvironmentSelector(data.ChangeControlEnvironments_Extended.Select(e => new Environments_Extended { Environment_Id = e.Environment_Id, Environment_Name = e.Environment_Name }));

            var btnCreate = new PostBackButtonLink { InnerText = "Save Change Control" };
            btnCreate.Click += (s, e) =>
            {
                // Required text boxes feed IsValid; returning here leaves the form on screen and
                // saves nothing.
                if (!this.IsValid)
                    return;

                // A name the current user directory resolves to a user is stored as "U"; anything
                // else, such as a group name no user matches, is stored as "G". The details and
                // perform pages read this code back.
                var principalType = WebUserContext.CurrentUserDirectory.TryGetUser(txtPrincipal.SelectedPrincipal) != null ? "U" : "G";

                // The id is null in create mode. This form always saves the OncePerEnvironment
                // performance type, and passes the selected environments as the selector's id CSV
                // string.
                DB.ChangeControls_CreateOrUpdateChangeControl(
                    this.ChangeControlId,
                    txtName.Text,
                    this.ApplicationId,
                    ctlReleaseNumber.SelectedValue,
                    txtGroupName.Text,
                    txtDescription.Text,
                    txtPrincipal.SelectedPrincipal,
                    principalType,
                    ChangeControlPerformanceTypes.OncePerEnvironment,
                    (YNIndicator)chkActive.Checked,
                    txtEnvironments.SelectedEnvironmentIdsCsv
                );

                // Closes the modal with true only after the save call returns.
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new SlimFormField("Release number:", ctlReleaseNumber),
                new SlimFormField("Name:", txtName),
                new SlimFormField("Group name:", txtGroupName),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Responsible principal:", txtPrincipal),
                new SlimFormField("Environments:", txtEnvironments),
                new SlimFormField("Active:", chkActive),
                new ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
