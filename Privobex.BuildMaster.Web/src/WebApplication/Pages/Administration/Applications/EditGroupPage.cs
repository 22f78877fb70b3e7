/*
 * Creates a new application group when no id is given, or edits an existing one, in a modal form.
 * All groups are read once and reused to fill the parent dropdown and to prefill the fields of the
 * edited group. On a valid save, a single create-or-update call writes the group, the user context
 * cache is invalidated and the modal closes. A database error instead shows its message in an
 * error box that is otherwise hidden.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [ModalPage(Width = 725, Height = 450)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSecurity)]
    [CanonicalUrl("/administration/applications/groups/edit")]
    internal sealed class EditGroupPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Null means create mode; it sets the title, the button text, which group is left out of
        /// the parent list, and whether the variable summary shows.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }

        public static string BuildUrl(int? applicationGroupId = null) => HttpArgumentProvider.BuildUrl<EditGroupPage>(Arg("ApplicationGroupId", applicationGroupId));

        protected override void CreateChildControls()
        {
            this.Title = this.ApplicationGroupId == null ? "Create New Application Group" : "Edit Application Group";

            var txtName = new ValidatingTextBox { Required = true };
            var txtDescription = new ValidatingTextBox { TextMode = TextBoxMode.MultiLine, Rows = 5 };

            // Materialized once so the dropdown and the edit lookup use the same snapshot.
            var allGroups = DB.ApplicationGroups_GetApplicationGroups().ToList();
            var ddlParentGroup = new Select();
            // The empty value stands for no parent.
            ddlParentGroup.Items.Add(new Option("(no parent)", ""));
            // Leaves out the group being edited so it cannot pick itself as parent; in create mode
            // the id is null and every group is listed.
            ddlParentGroup.Items.AddRange(
                allGroups.Where(g => g.ApplicationGroup_Id != this.ApplicationGroupId)
                .Select(g => new Option(g.ApplicationGroup_Name, g.ApplicationGroup_Id.ToString()))                
                );

            if (this.ApplicationGroupId != null)
            {
                // First throws if no group has this id.
                var group = allGroups.First(g => g.ApplicationGroup_Id == this.ApplicationGroupId);

                txtName.Text = group.ApplicationGroup_Name;
                txtDescription.Text = group.ApplicationGroup_Description;
                // If the parent id is null its ToString is empty, which selects the "(no parent)"
                // option.
                ddlParentGroup.SelectedValue = group.Parent_ApplicationGroup_Id.ToString();
            }

            // Reads "Create Group" in create mode and "Save Group" when editing.
            var btnSave = new PostBackButtonLink { InnerText = $"{(this.ApplicationGroupId == null ? "Create" : "Save")} Group" };

            var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

            btnSave.Click += (s, e) =>
            {
                // Stops here when any validator fails, e.g. an empty required name.
                if (!this.IsValid)
                    return;

                try
                {
                    DB.ApplicationGroups_CreateOrUpdateApplicationGroup(this.ApplicationGroupId, txtName.Text, txtDescription.Text, AH.ParseInt(ddlParentGroup.SelectedValue));
                    // Runs only after the write succeeds, since the help text says parent groups
                    // pass on user permissions.
                    WebUserContext.InvalidateCache();
                    this.CloseModalWindow(true);
                }
                catch (DbException ex)
                {
                    // Only DbException is caught and shown here; other exceptions propagate.
                    ctlError.Controls.Add(new P("There was an error updating the application group: " + ex.Message));
                    ctlError.Visible = true;
                }
            };
            // The variable summary is shown only when editing, since a new group has no id yet.
            this.MainContent.Add(
                ctlError,
                new SlimFormField("Name:", txtName),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Parent group:", ddlParentGroup)
                {
                    HelpText = "Assigning a parent group will display this application group beneath the parent in the navigation menu and will also apply user permissions of any ancestor groups to this group. Permissions assigned directly to this group or closer ancestors will take precedence over privileges assigned to further ancestors."
                },
                new VariableSummary(null, null, null, applicationGroupId: this.ApplicationGroupId) { Visible = this.ApplicationGroupId != null },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
