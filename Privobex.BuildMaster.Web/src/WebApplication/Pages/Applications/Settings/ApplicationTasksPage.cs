using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings
{
    /// <summary>
    /// The privileges (grants and restrictions) scoped to the application.
    /// </summary>
    [ApplicationCanonicalUrl("/settings/permissions")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    [PageTitle("Permissions")]
    internal sealed class ApplicationTasksPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ApplicationTasksPage>(applicationId);

        protected override void CreateChildControls()
        {
            var table = new StyledTable(new StyledTableHeaderRow("Principal", "Role", "Environment", "Type"));
            foreach (var p in DB.Security_GetPrivileges().Where(p => p.Application_Id == this.ApplicationId).OrderBy(p => p.Principal_Name))
                table.Rows.Add(new StyledTableRow(p.Principal_Name, p.Role_Name, p.Environment_Name ?? "(all)", p.PrivilegeType_Code == "D" ? "Restrict" : "Grant"));
            if (table.Rows.Count == 1)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no privileges scoped to this application.") { ColumnSpan = 4 }));

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Permissions, this.ApplicationId),
                    table
                )
            );
        }
    }
}
