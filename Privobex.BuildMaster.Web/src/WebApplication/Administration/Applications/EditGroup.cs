/*
 * A modal form that either creates an application group or edits an existing one, depending on
 * whether the applicationGroupId query value parses to a number. In edit mode the name,
 * description and parent id are filled in by scanning the full list of groups for a matching id.
 * When the form is valid, the create-or-update procedure runs and returns the group's id. The
 * variables control then saves its values under that id, and the window closes. The parent group
 * is never edited here; it is only carried through from the loaded row.
 */
using System.Data;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using VariableOverview = Privobex.BuildMaster.Web.Controls.VariableOverview;
namespace Privobex.BuildMaster.Web.WebApplication.Administration.Applications
{
    [Tag("application-groups")]
    internal sealed class EditGroup : LegacyPopUpPageBase
    {
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.ManageApplicationGroups };
            }
        }

        /// <summary>
        /// The query value is read again on every access. A null result puts the whole page in
        /// create mode: the title, the button text and the null id passed to the save procedure all
        /// depend on it.
        /// </summary>
        private int? ApplicationGroupId
        {
            get { return Util.Int.ParseN(Request["applicationGroupId"]); }
        }

        protected override void CreateChildControls()
        {
            var groupId = this.ApplicationGroupId;

            this.Title = groupId == null ? "Create New Application Group" : "Edit Application Group";
            var txtName = new ValidatingTextBox()
            {
                Width = 300,
                Required = true
            };
            var txtDescription = new TextBox()
            {
                Width = 300,
                TextMode = TextBoxMode.MultiLine,
                Rows = 3
            };

            int? parentGroupId = null;
            if (groupId != null)
            {
                // All groups are fetched and compared one by one, not looked up by id. If no row
                // matches, the fields stay empty and parentGroupId stays null, but the save still
                // sends the requested id.
                foreach (DataRow row in StoredProcs.ApplicationGroups_GetApplicationGroups().ExecuteDataTable().Rows)
                {
                    if ((int)row["ApplicationGroup_Id"] == groupId.Value)
                    {
                        txtName.Text = row["ApplicationGroup_Name"].ToString();
                        txtDescription.Text = row["ApplicationGroup_Description"].ToString();
                        // A database null does not convert to int, so the "as int?" cast yields
                        // null for a group without a parent, where a hard cast would throw.
                        parentGroupId = row["Parent_ApplicationGroup_Id"] as int?;
                        break;
                    }
                }
            }

            var btnCreate = new Button()
            {
                CssClass = "button",
                Text = string.Format("{0} Group", groupId == null ? "Create" : "Save")
            };

            // Before a save, the control shows the variables of the requested group, which is none
            // when creating. The click handler then points it at the returned id.
            var ctlVariables = new VariableOverview()
            {
                ApplicationGroupId = this.ApplicationGroupId
            };

            btnCreate.Click += (s, e) =>
            {
                // The Required name box fails validation when empty, and the handler then returns
                // without saving or closing.
                if (!this.IsValid)
                    return;

                // A null id creates the group, otherwise that group is updated, keeping its parent
                // group; either way the group's id comes back.
                ctlVariables.ApplicationGroupId = StoredProcs.ApplicationGroups_CreateOrUpdateApplicationGroup(
                    ApplicationGroup_Id: groupId,
                    ApplicationGroup_Name: txtName.Text,
                    ApplicationGroup_Description: txtDescription.Text,
                    Parent_ApplicationGroup_Id: parentGroupId
                ).Execute();
                // Variables are saved after the group row, under the id it came back with, so a
                // new group gets them too.
                ctlVariables.UpdateVariables();
                this.CloseWindow(true);
            };

            this.MainContent.Add(
                new FormFieldGroup(
                    "Name",
                    "Specify the name used to identify this Application Group.",
                    false,
                    new StandardFormField("Application Group Name:", txtName)
                ),
                new FormFieldGroup(
                    "Description",
                    "Provide an optional description for the Application Group.",
                    false,
                    new StandardFormField("Application Group Description:", txtDescription)
                ),
                new FormFieldGroup(
                    "Variables",
                    "Provide variable values for the Application Group.",
                    true,
                    new StandardFormField(string.Empty, ctlVariables)
                ),
                new ActionButtonContainer(btnCreate, new CloseModalButtonLink())
            );
        }
    }
}
