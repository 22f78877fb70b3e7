/*
 * Shows a modal confirmation for removing one privilege, identified by the PrivilegeId
 * query-string value. On a confirmed postback it runs the removal stored procedure and closes the
 * modal. Access requires the AdminSecurity secured task.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [PageTitle("Delete Privilege")]
    [ModalPage]
    [CanonicalUrl("/administration/security/delete-privilege")]
    [SecuredTaskRequired(SecuredTask.AdminSecurity)]
    internal sealed class DeletePrivilegeModalPage : CanonicalPageBase
    {
        [QueryStringArgument]
        public int PrivilegeId { get; set; }

        /// <summary>
        /// Builds the canonical page URL with the privilege id as the PrivilegeId query argument,
        /// the same name the property above binds from.
        /// </summary>
        public static string BuildUrl(int privilegeId)
        {
            return BuildBaseUrl<DeletePrivilegeModalPage>(Arg("PrivilegeId", privilegeId));
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink { InnerText = "Delete Privilege" };
            // Cancel is a separate close link with no handler here, so only this button deletes.
            btnDelete.Click += (s, e) =>
            {
                StoredProcs.Security_RemovePrivilege(this.PrivilegeId).Execute();

                // Closing comes after the delete, so the modal stays open if the stored procedure
                // throws.
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Information,
                    Controls =
                    {
                        new P("Are you sure you want to delete this privilege? Deleting a privilege may result in users becoming locked out of BuildMaster."),
                        new ActionButtonContainer(
                            new CloseModalButtonLink { InnerText = "Cancel" },
                            btnDelete
                        )
                    }
                }
            );
        }
    }
}
