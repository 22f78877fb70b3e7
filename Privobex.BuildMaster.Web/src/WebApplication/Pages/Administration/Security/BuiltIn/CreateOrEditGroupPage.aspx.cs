/*
 * Shows a modal form that creates a built-in group or edits the members of an existing one,
 * depending on whether the GroupName query argument is present. The name box can be edited only
 * when creating, and its server validator rejects reserved group names and any name that is
 * reserved for a user or already used by one. Saving sends the name and the chosen members to the
 * database as one XML string, clears the cached user context and closes the modal.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Tables = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltIn
{
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageUsers)]
    [CanonicalUrl("/administration/security/built-in/edit-group")]
    [ModalPage]
    internal sealed class CreateOrEditGroupPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public string GroupName { get; set; }

        /// <summary>
        /// A null groupName builds the create URL; passing a name opens the same page in edit mode.
        /// </summary>
        public static string BuildUrl(string groupName = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditGroupPage>(Arg("GroupName", groupName));
        }

        protected override void CreateChildControls()
        {
            this.Title = string.IsNullOrEmpty(this.GroupName) ? "Create Group" : "Edit Group";

            // Its Users rows feed the member suggestions and its UserGroups rows supply the
            // current members below.
            var data = DB.Users_GetUser(null);

            var txtGroupName = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 250,
                Text = this.GroupName,
                Enabled = string.IsNullOrEmpty(this.GroupName)
            };
            txtGroupName.ServerValidate += (s, e) =>
            {
                // Both checks run in turn, and either one marks the value invalid; when both
                // match, the second message replaces the first.
                if (GroupsPage.ReservedGroupNames.Contains(e.Value, StringComparer.OrdinalIgnoreCase))
                {
                    txtGroupName.ValidatorText = "This group name is reserved.";
                    e.IsValid = false;
                }

                if (UsersPage.ReservedUserNames.Concat(DB.Users_GetUsers().Select(u => u.User_Name)).Contains(e.Value, StringComparer.OrdinalIgnoreCase))
                {
                    txtGroupName.ValidatorText = "A group cannot have the same name as a user.";
                    e.IsValid = false;
                }
            };

            var txtUsers = new TagTextBox(
                data.Users.Select(u => u.User_Name),
                data.UserGroups.Where(g => string.Equals(g.Group_Name, this.GroupName, StringComparison.OrdinalIgnoreCase)).Select(g => g.User_Name).OrderBy(u => u)
            );

            var btnSave = new PostBackButtonLink(
                string.IsNullOrEmpty(GroupName) ? "Create Group" : "Save Changes",
                () =>
                {
                    DB.Users_CreateOrUpdateGroup(
                        txtGroupName.Text,
                        new XElement("users", txtUsers.SelectedTags.Select(u => new XElement("username", u))).ToString(SaveOptions.DisableFormatting)
                    );
                    // Cleared after the save so cached user information is read again and picks up
                    // the new membership.
                    WebUserContext.InvalidateCache();

                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Group name:", txtGroupName),
                new SlimFormField("Members:", txtUsers),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
