/*
 * Shows a modal confirmation for deleting the role named by the RoleId query-string value, and
 * displays that role's name. On postback it deletes the role and closes the modal. Before
 * deleting, it reads all roles and refuses when only one exists.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [ModalPage]
    [CanonicalUrl("/administration/security/delete-role")]
    [SecuredTaskRequired(SecuredTask.AdminSecurity)]
    [PageTitle("Delete Role")]
    internal sealed class DeleteRoleModalPage : CanonicalPageBase
    {
        [QueryStringArgument]
        public int RoleId { get; set; }

        public static string BuildUrl(int roleId)
        {
            return BuildBaseUrl<DeleteRoleModalPage>(Arg("RoleId", roleId));
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink { InnerText = "Delete Role" };
            btnDelete.Click += (s, e) =>
            {
                // Take(2) stops after two rows, which is enough to tell one role from several.
                // With three roles it yields 2 and the delete proceeds; with one it yields 1 and
                // throws. The check counts every role, not whether RoleId is the remaining one,
                // and zero roles also passes.
                if (StoredProcs.Security_GetRoles().Execute().Roles.Take(2).Count() == 1)
                    throw new InvalidOperationException("Cannot delete the last role.");

                StoredProcs.Security_DeleteRole(this.RoleId).Execute();

                this.CloseModalWindow();
            };

            // First() throws if no role has this id, so an unknown RoleId fails while the page is
            // built rather than showing an empty name.
            var roleName = (from r in StoredProcs.Security_GetRole(RoleId).Execute().Roles
                            select r.Role_Name).First();

            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Information,
                    Controls =
                    {
                        new P("Are you sure you want to delete the \"" + roleName + "\" role? Deleting a role may result in users becoming locked out of BuildMaster."),
                        new ActionButtonContainer(
                            new CloseModalButtonLink { InnerText = "Cancel" },
                            new Spacer(),
                            btnDelete
                        )
                    }
                }
            );
        }
    }
}
