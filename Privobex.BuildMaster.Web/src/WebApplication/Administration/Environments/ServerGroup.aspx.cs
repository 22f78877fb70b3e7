/*
 * Renders a read-only page for one server group, identified by the serverId query-string value. A
 * single procedure call returns both the group's row and its environments, and any id that is
 * missing or is not a group throws before anything is rendered. Three tables are then built:
 * details, environments and servers in the group. Each starts with a header row from CreateTable.
 * Links are added only when the user is authorized, and the final layout depends on the order in
 * which rows are added.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers")]
    [Tag("server-groups")]
    internal sealed class ServerGroup : LegacyPageBase
    {
        /// <summary>
        /// This is assigned once in CreateChildControls, after both validation checks pass, and is
        /// read only after that point.
        /// </summary>
        private DataRow server;
        
        public ServerGroup()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq152; }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ServersView };
            }
        }

        /// <summary>
        /// Every read parses the query string again, so each use below repeats that work.
        /// </summary>
        private int ServerId
        {
            get { return parseQueryStringId("serverId", true); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // This expects two result sets, named Servers and Environments, in that order.
            var ds = StoredProcs.Environments_GetServer(ServerId).ExecuteDataSet("Servers", "Environments");
            if (ds.Tables["Servers"].Rows.Count == 0)
                throw new InvalidOperationException("Server not found.");
            // Only the exact string "N" is rejected. Any other indicator value passes and is
            // treated as a group.
            if (ds.Tables["Servers"].Rows[0]["ServerGroup_Indicator"].Equals("N"))
                throw new InvalidOperationException("The server ID being viewed is not a server group.");

            this.server = ds.Tables["Servers"].Rows[0];

            var environments = ds.Tables["Environments"];

            this.Title = server["Server_Name"].ToString() + " Server Group";

            var environmentsTable = CreateTable("Environments");

            foreach (DataRow environment in environments.Rows)
            {
                // Each link carries both its environment's id and the EnvironmentStatusView task.
                environmentsTable.AddRow().AddCell(
                    new SecuredLink()
                    {
                        Text = environment["Environment_Name"].ToString(),
                        Tasks = new[] { SecuredTask.EnvironmentStatusView },
                        NavigateUrl = "/Administration/Environments/Environment.aspx?environmentId=" + environment["Environment_Id"].ToString(),
                        EnvironmentId = (int)environment["Environment_Id"]
                    }
                );
            }

            // A count of 1 means only the header row exists. For example, two environments give 3
            // rows and skip this message. The check must come before the optional manage-link row
            // is added, or that row would hide the empty case.
            if (environmentsTable.Rows.Count == 1)
            {
                environmentsTable.AddRow().AddCell("This server is not associated with any environments.")
                    .ColSpanLastCell(2)
                    .PadLastCell();
            }

            if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.EnvironmentsManageServers))
            {
                environmentsTable.AddRow().AddCell(
                    new HyperLinkButton()
                    {
                        NavigateUrl = "/Administration/Environments/ServerEnvironments.aspx?serverId=" + ServerId.ToString(),
                        Text = "Add or Remove from Environment",
                        HyperLinkType = HyperLinkButton.HyperLinkTypes.Secondary
                    }
                ).PadLastCell();
            }

            var detailsTable = CreateTable("Server Details");

            // The header is row 0, so Server ID becomes row 1 and the widths set below depend on
            // that position.
            detailsTable.AddRow()
                .AddCell("Server ID")
                    .AddCell(server["Server_Id"].ToString())
                .AddRow()
                .AddCell("Group Name")
                    .AddCell(server["Server_Name"].ToString())
                .AddRow()
                .AddCell("Created")
                    .AddCell(string.Format("{0:d} by {1}", server["CreatedOn_Date"], server["CreatedBy_User_Name"]))
                .AddRow()
                .AddCell("Modified")
                    .AddCell(string.Format("{0:d} by {1}", server["ModifiedOn_Date"], server["ModifiedBy_User_Name"]));

            var serversTable = CreateTable("Servers in Group");

            {
                var servers = StoredProcs.Environments_GetServersInGroup(ServerId, "Y").ExecuteDataTable();

                if (servers.Rows.Count == 0)
                {
                    serversTable.AddRow().AddCell("There are no servers in this group.");
                }
                else
                {
                    foreach (DataRow row in servers.Rows)
                    {
                        serversTable.AddRow().AddCell(
                                new HyperLink()
                                {
                                    Text = row["Server_Name"].ToString(),
                                    NavigateUrl = WUtil.RoutedUrl<ServerDetailsPage>("serverId=" + row["Server_Id"].ToString())
                                }
                            );
                    }
                }

                // Unlike the environment and edit links, this footer link is added with no
                // authorization check.
                serversTable.AddFooterRow()
                    .AddCell(
                        new HyperLinkButton()
                        {
                            Text = "Add or Remove Servers",
                            HyperLinkType = HyperLinkButton.HyperLinkTypes.Secondary,
                            NavigateUrl = WUtil.RoutedUrl<ServerGroupServers>("groupId=" + ServerId)
                        }
                    ).ColSpanLastCell(2);

                // This row is appended last, so the LastCell styling below lands on a different
                // cell depending on whether the user can edit.
                if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ServersEdit))
                {
                    detailsTable.AddRow()
                        .AddCell(
                                new HyperLinkButton()
                                {
                                    NavigateUrl = WUtil.RoutedUrl<EditServerGroup>("serverId=" + ServerId),
                                    Text = "Edit Details",
                                    HyperLinkType = HyperLinkButton.HyperLinkTypes.Secondary,
                                    WindowWidth = 750,
                                    WindowHeight = 600
                                }
                            );
                }

                // Widths are set on the first data row, Server ID, because row 0 is the header.
                detailsTable.Rows[1].Cells[0].Width = 150;
                detailsTable.Rows[1].Cells[1].Width = 500;
                detailsTable.LastCell.Style[HtmlTextWriterStyle.Padding] = "10px 10px 10px 20px";
                detailsTable.LastCell.ColumnSpan = 2;

                MainContent.Add(
                    new PageHeading { Title = this.Title },
                    detailsTable,
                    environmentsTable,
                    serversTable
                );
            }
        }

        /// <summary>
        /// Every table starts with one header cell spanning two columns, so callers can count on
        /// row 0 being the header.
        /// </summary>
        private static BuildMasterStyledTable CreateTable(string title)
        {
            return (BuildMasterStyledTable)new BuildMasterStyledTable().AddHeaderRow().AddHeaderCell(title).ColSpanLastCell(2);
        }
    }
}
