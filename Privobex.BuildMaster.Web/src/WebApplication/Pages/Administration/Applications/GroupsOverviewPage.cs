/*
 * Lists every application group with its parent group and member applications, and lets the user
 * delete a group or open the create and edit modals. It loads all groups once and pairs each with
 * its parent in memory. For each group it draws its member applications from the application
 * cache. A delete button calls the static Ajax handler with the group id, and the page refreshes
 * afterward so the table is rebuilt from the database.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [PageTitle("Manage Application Groups")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageResources)]
    [CanonicalUrl("/administration/applications/groups")]
    internal sealed class GroupsOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<GroupsOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            var groups = DB.ApplicationGroups_GetApplicationGroups();

            // Left outer join of the group list with itself. A group with a null parent id, or a
            // parent id that matches no loaded group, still appears once, with Parent set to null.
            var groupsAndParents =
                from g in groups
                join pg in groups on g.Parent_ApplicationGroup_Id equals pg.ApplicationGroup_Id into groupsWithParents
                from item in groupsWithParents.DefaultIfEmpty()
                select new { Group = g, Parent = item };

            var table = new StyledTable(new StyledTableHeaderRow("Name", "Parent Group", "Applications", " "));
            // The query is deferred, so Any and the foreach below each run the join again over the
            // same loaded groups.
            if (groupsAndParents.Any())
            {
                foreach (var group in groupsAndParents)
                {
                    // The array holds link controls with separator literals between them, so its
                    // length is zero only when the group has no applications.
                    var apps = GetApplicationsInGroup(group.Group.ApplicationGroup_Id);
                    // The four cells are the edit link, the parent name ("-" when Parent is null),
                    // the application links and the delete button.
                    table.Rows.Add(new StyledTableRow
                    (
                        new ModalHyperLink(EditGroupPage.BuildUrl(group.Group.ApplicationGroup_Id), group.Group.ApplicationGroup_Name),
                        group.Parent?.ApplicationGroup_Name ?? "-",
                        new StyledTableCell(apps),
                        new ActionButtonContainer
                        (
                            new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(Delete, group.Group.ApplicationGroup_Id))
                            {
                                RefreshOnClose = true,
                                ConfirmationMessage = "Are you sure you want to delete the \"" + group.Group.ApplicationGroup_Name + "\" application group?" + (apps.Length > 0 ? " The applications in this group will become ungrouped." : "")
                            }
                        )
                    ));
                }
            }
            else
            {
                // Spans all four header columns so the empty-state message fills the row.
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no Application Groups to display.") { ColumnSpan = 4 }));
            }

            this.MainContent.Add
            (
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    "Application Groups"
                },
                new ContentContainer
                (
                    table,
                    new ActionButtonContainer(new OpenModalButtonLink { Href = EditGroupPage.BuildUrl(), InnerText = "Create New Application Group" })
                )
            );
        }

        /// <summary>
        /// Runs as an Ajax call from the row's delete button, which binds the group id through
        /// ActionHandlerDirective. Because RefreshOnClose is set, the page reloads afterward.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        private static void Delete(int id)
        {
            DB.ApplicationGroups_DeleteApplicationGroup(id);
        }

        /// <summary>
        /// Filters the cached applications by group id, builds a link to each application's
        /// overview page, and places a ", " literal between consecutive links. Returns an empty
        /// array when no application is in the group.
        /// </summary>
        private static object[] GetApplicationsInGroup(int groupId)
        {
            var list = ApplicationCache.GetApplications()
                .Where(a => a.ApplicationGroup_Id == groupId)
                .Select(a => 
                {
                    // The link carries the application id and the ViewApplications task, which the
                    // SecuredLink control uses for its own check.
                    var securedLink = new SecuredLink();
                    securedLink.Text = a.Application_Name;
                    securedLink.NavigateUrl = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ApplicationOverviewPage.BuildUrl(a.Application_Id);
                    securedLink.ApplicationId = a.Application_Id;
                    securedLink.Tasks = new[] { BuildMasterSecuredTask.ViewApplications };
                    return securedLink;
                })
                .Interleave(() => new LiteralControl(", "))
                .ToArray();

            return list;
        }
    }
}
