/*
 * Builds the administration page that lists roles from the security query in a table, one row per
 * role. Each row links the role name to an edit modal and carries a delete icon. A breadcrumb
 * banner sits above the table and a create button below it. All controls are assembled in
 * CreateChildControls, and the page requires the roles-view secured task.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.Privileges
{
    [PageTitle("Customize Tasks")]
    [SecuredTaskRequired( SecuredTask.RolesView )]
    [CanonicalUrl( "/administration/security/customize-tasks" )]
    internal sealed class RolesOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Returns this page's URL with no arguments, for use by links on other pages.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<RolesOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            var table = new StyledTable(
                new StyledTableHeaderRow( "Task", "Description", new StyledTableHeaderCell { Width = 75 } )
            );

            var rolesQuery = DB.Security_GetRoles();
            // A group join pairs each role with the tasks whose Role_Id matches. A role with no
            // matching tasks still gets a row, with an empty task list. Roles are sorted by name
            // and each role's tasks by task name.
            foreach( var r in from role in rolesQuery.Roles
                              join t in rolesQuery.RoleTasks_Extended on role.Role_Id equals t.Role_Id into roleTasks
                              select new { r = role, roleTasks } into a
                              orderby a.r.Role_Name
                              select new
                              {
                                  r = a.r,
                                  Tasks = ( from t in a.roleTasks
                                            orderby t.Task_Name
                                            select t.Task_Name ).ToList()
                              } )
            {
                // The second cell passes the role description and the comma-joined task names,
                // such as "Build, Deploy", to AH.CoalesceStr.
                table.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink( CreateOrEditRolePage.BuildUrl( r.r.Role_Id ), r.r.Role_Name ),
                        AH.CoalesceStr( r.r.Role_Description, string.Join( ", ", r.Tasks ) ),
                        new Div( new ModalHyperLink { Href = DeleteRolePage.BuildUrl( r.r.Role_Id ), Class = "icon delete" } ) { Style = "text-align: right;" }
                    )
                );
            }

            var breadcrumb = new Breadcrumb();
            breadcrumb.Add( "Administration", AdminOverviewPage.BuildUrl() );
            breadcrumb.Add( "Security", TasksPage.BuildUrl( null ) );

            // The create button passes null to CreateOrEditRolePage.BuildUrl, while the edit links
            // pass the role's Role_Id.
            this.MainContent.Add(
                new Banner(
                    new BannerSection( breadcrumb, new H1( this.Title ) )
                ),
                new ContentContainer(
                    table,
                    new ActionButtonContainer( new OpenModalButtonLink { InnerText = "Create Custom Task", Href = CreateOrEditRolePage.BuildUrl( null ) } )
                )
            );
        }
    }
}
