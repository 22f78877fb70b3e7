/*
 * Shows a modal form that creates a built-in user or edits an existing one, depending on the
 * optional Username query argument. When editing, it loads the user and their group rows to fill
 * the fields, hides the name input and shows the name as text instead. Saving runs one database
 * transaction that first creates or updates every selected group and then writes the user with
 * their group list as XML. A password is stored only when one was typed, after the commit; then
 * the cached user context is cleared and the modal closes.
 */
using System;
using System.Collections.Generic;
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
    [ModalPage]
    [CanonicalUrl("/administration/security/built-in/create-user")]
    internal class CreateOrEditUserPage : BuildMasterSimplePage
    {
        /// <summary>
        /// A null username builds the create URL; a name opens the page in edit mode.
        /// </summary>
        public static string BuildUrl(string username = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditUserPage>(Arg("Username", username));
        }

        [QueryStringArgument(IsOptional = true)]
        public string Username { get; set; }
       
        protected override void CreateChildControls()
        {
            Tables.Users user = null;
            IEnumerable<Tables.UserGroups> groups = null;

            this.Title = string.IsNullOrEmpty(this.Username) ? "Create User" : "Edit User";

            if (!string.IsNullOrEmpty(this.Username)) 
            {
                var data = DB.Users_GetUser(this.Username);
                // Single throws unless exactly one user row comes back, so editing an unknown name
                // fails here instead of showing an empty form.
                user = data.Users.Single();
                groups = data.UserGroups;
            }

            var selectableGroups = DB.Users_GetGroups().ToList();
            var txtUsername = new SimpleInput
            {
                Required = true,
                MaxLength = 250,
                Value = user?.User_Name,
                Visible = user == null,
                ServerValidate = (name) =>
                {
                    // Returning at the first match shows a single message; the group check
                    // compares without case against reserved group names and every existing group,
                    // so a name of Devs or devs is refused while a group Devs exists.
                    if (UsersPage.ReservedUserNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                        return new ValidationResults(false, "This user name is reserved.");

                    if (GroupsPage.ReservedGroupNames.Concat(DB.Users_GetGroups().Select(g => g.Group_Name)).Contains(name, StringComparer.OrdinalIgnoreCase))
                        return new ValidationResults(false, "A user cannot have the same name as a group.");

                    return new ValidationResults(true);
                }
            };
            // Required only when creating; when editing, an empty value keeps the stored password,
            // which the save handler relies on.
            var txtPassword = new SimpleInput
            {
                Required = user == null,
                DefaultText = "unchanged"
            };
            var txtDisplayName = new SimpleInput
            {
                Required = true,
                MaxLength = 250,
                Value = user?.Display_Name
            };
            var txtEmailAddress = new SimpleInput
            {
                MaxLength = 250,
                Value = user?.Email_Address
            };
            var txtGroups = new TagTextBox(selectableGroups.Select(g => g.Group_Name), groups?.Select(ug => ug.Group_Name)) { ID = "txtGroups", AllowTagCreation = true };

            var btnSave = new PostBackButtonLink(
                user == null ? "Create User" : "Save Changes",
                () =>
                {
                    using (var context = new DB.Context())
                    {
                        context.BeginTransaction();

                        // Each selected tag, including one typed in as new, is created or updated
                        // first, so the group list written with the user names only groups that
                        // exist in the same transaction.
                        foreach (var group in txtGroups.SelectedTags)
                            context.Users_CreateOrUpdateGroup(group, null);

                        context.Users_CreateOrUpdateUser(
                            txtUsername.Value,
                            txtDisplayName.Value,
                            txtEmailAddress.Value,
                            new XDocument(new XElement("groups", txtGroups.SelectedTags.Select(g => new XElement("group", g)))).ToString(SaveOptions.DisableFormatting),
                            YNIndicator.No);

                        context.CommitTransaction();

                        // Runs after CommitTransaction, so a failing password write leaves the
                        // user and groups already saved; an empty box keeps the current password.
                        if (!string.IsNullOrEmpty(txtPassword.Value))
                            global::Privobex.BuildMaster.Extensibility.UserDirectories.BuiltInDirectory.SetPassword(txtUsername.Value, txtPassword.Value);
                    }

                    WebUserContext.InvalidateCache();
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("User name:", new ISimpleControl[] { txtUsername, new LiteralHtml(user?.User_Name, true) { Visible = user != null } }),
                new SlimFormField("Password:", txtPassword),
                new SlimFormField("Display name:", txtDisplayName),
                new SlimFormField("Email address:", txtEmailAddress),
                new SlimFormField("Groups:", txtGroups),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
