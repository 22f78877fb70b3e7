/*
 * A modal that asks for confirmation before deleting one group. The group name comes from the
 * "GroupName" query argument that BuildUrl adds, and it is bound to the GroupName property. The
 * warning text shows that name. Clicking the delete button calls Users_DeleteGroup with the same
 * name and then closes the modal.
 */
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [ModalPage]
    [PageTitle("Delete Group")]
    [CanonicalUrl("/administration/security/built-in/delete-group")]
    [SecuredTaskRequired(SecuredTask.Security)]
    [Tag("security"), Tag("users")]
    internal sealed class DeleteGroupPage : BuildMasterPage
    {
        public static string BuildUrl(string groupName)
        {
            // The argument name must stay "GroupName" to match the query-string property below.
            return BuildMasterPage.BuildBaseUrl<DeleteGroupPage>(Arg("GroupName", groupName));
        }
        [QueryStringArgument]
        public string GroupName { get; set; }

        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink { InnerText = "Delete Group" };
            btnDelete.Click += (s,e) => {
                // Runs only on the delete button's postback, so opening the modal changes nothing.
                DB.Users_DeleteGroup(GroupName);
                
                this.CloseModalWindow(false);
            };

            // The name is placed in bold between two fixed literal strings.
            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBoxType.Warning,
                    Controls = 
                    {
                        new LiteralControl("Are you sure you want to delete the "),
                        new B(GroupName),
                        new LiteralControl(" group? This may impact members' privileges."),
                    }
                },
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
