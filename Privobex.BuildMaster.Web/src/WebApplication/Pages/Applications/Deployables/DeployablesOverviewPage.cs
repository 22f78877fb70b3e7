using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    /// <summary>
    /// The application's deployables (the older release model's named parts): its own and those it imports.
    /// </summary>
    [ApplicationCanonicalUrl("/deployables")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    [PageTitle("Deployables")]
    internal sealed class DeployablesOverviewPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<DeployablesOverviewPage>(applicationId);

        protected override void CreateChildControls()
        {
            var table = new StyledTable(new StyledTableHeaderRow("Deployable", "Application"));
            foreach (var d in DB.Applications_GetDeployables(this.ApplicationId))
                table.Rows.Add(new StyledTableRow(d.Deployable_Name, this.ApplicationInfo.Application_Name));
            foreach (var d in DB.Applications_GetImportedDeployables(this.ApplicationId))
                table.Rows.Add(new StyledTableRow(d.Deployable_Name, d.ImportedFrom_Application_Name));
            if (table.Rows.Count == 1)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no deployables in this application.") { ColumnSpan = 2 }));

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Deployables, this.ApplicationId),
                    table
                )
            );
        }
    }
}
