/*
 * A modal form that creates a group, or edits one when a name is supplied, with a name box and a
 * tag box of members. The parameterless CreateChildControls passes null, which gives the empty
 * create form. A subclass can pass a name to prefill and disable the name box and preselect
 * current members. Saving sends the name and an XML member list to Users_CreateOrUpdateGroup, then
 * closes the modal.
 */
using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [ModalPage]
    [PageTitle("Create Group")]
    [CanonicalUrl("/administration/security/built-in/create-group")]
    [SecuredTaskRequired(SecuredTask.Security)]
    [Tag("security"), Tag("users")]
    internal class CreateGroupPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildMasterPage.BuildBaseUrl<CreateGroupPage>();
        }

        protected override void CreateChildControls()
        {
            this.CreateChildControls(null);
        }
        /// <summary>
        /// Null or empty groupName selects create mode; any other value selects edit mode for that
        /// group.
        /// </summary>
        protected void CreateChildControls(string groupName)
        {
            var userData = DB.Users_GetUser(null);

            var txtGroupName = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 250
            };
            // In edit mode the name is shown but cannot be typed over.
            if (!string.IsNullOrEmpty(groupName)) {
                txtGroupName.Text = groupName;
                txtGroupName.Enabled = false;
            }

            // The tag choices are every user name returned by the null-argument lookup.
            var txtUsers = new TagTextBox(userData.Users.Select(u => u.User_Name));
            // Current members are matched by group name ignoring case, so "Devs" also picks up
            // rows stored as "devs"; they are added in user-name order.
            if (!string.IsNullOrEmpty(groupName))
                txtUsers.SelectedTags.AddRange(
                    from g in userData.UserGroups
                    where string.Equals(g.Group_Name, groupName, System.StringComparison.OrdinalIgnoreCase)
                    orderby g.User_Name
                    select g.User_Name
                );

            var btnSave = new PostBackButtonLink
            {
                InnerText = string.IsNullOrEmpty(groupName) ? "Create Group" : "Save Changes"
            };
            // Members alice and bob are sent as
            // "<users><username>alice</username><username>bob</username></users>" with no
            // whitespace, and no members gives "<users />".
            btnSave.Click += (s,e) => {
                DB.Users_CreateOrUpdateGroup(
                     txtGroupName.Text,
                     new XElement(
                         "users",
                         from u in txtUsers.SelectedTags
                         select new XElement(
                             "username",
                             u
                         )
                     ).ToString(SaveOptions.DisableFormatting)
                );

                // The modal closes only after the database call has returned.
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Group name:", txtGroupName),
                new SlimFormField("Members:", txtUsers),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
