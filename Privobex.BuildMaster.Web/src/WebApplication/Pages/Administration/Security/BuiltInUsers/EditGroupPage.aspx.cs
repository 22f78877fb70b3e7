/*
 * Reuses the CreateGroupPage form in edit mode, passing the GroupName query argument. That
 * prefills and disables the name box and preselects the group's current members.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;


namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [ModalPage]
    [PageTitle("Edit Group")]
    [CanonicalUrl("/administration/security/built-in/edit-group")]
    [SecuredTaskRequired(SecuredTask.Security)]
    [Tag("security"), Tag("users")]
    internal sealed class EditGroupPage : CreateGroupPage
    {
        public static string BuildUrl(string groupName)
        {
            return BuildMasterPage.BuildBaseUrl<EditGroupPage>(Arg("GroupName", groupName));
        }
        [QueryStringArgument]
        public string GroupName { get; set; }

        protected override void CreateChildControls()
        {
            // If the query argument is missing or empty, the base method falls back to the blank
            // create form.
            CreateChildControls(this.GroupName);
        }
    }
}
